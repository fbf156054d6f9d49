/*
 * Builds a vertical list of UI controls inside a container by getting prefab instances from a
 * FormControlDatabase and parenting them under it. init must run before any add call: it picks the
 * debug or game database from Manager.data when none is assigned, and clears both the container
 * and the tracked fields. Fields are tracked in add order, so sync can refresh them and the select
 * methods can move keyboard or gamepad focus among them. A change made through a tracked field's
 * setter raises onChanged and then onFieldChanged.
 */
using ZaltaTia.Seasons;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


namespace ZaltaTia.UI
{
    [Serializable]
    public class Form
    {
        public FormControlDatabase database;
        public RectTransform container;
        /// <summary>
        /// Holds only controls added through addField, in add order; labels and spaces are parented
        /// but not tracked, so the indexes used by select and getSelectedIndex count fields only.
        /// </summary>
        readonly List<BaseField> fields = new List<BaseField>();
        public Action onChanged;
        public Action<BaseField> onFieldChanged;
        /// <summary>
        /// True only when database is the same object as the debug database held by Manager.data.
        /// </summary>
        public bool useDebugSkin { get { return database == Manager.data.formControlDatabaseDebug; } }
        public void init(RectTransform _container, bool _useDebugSkin = false)
        {
            container = _container;
            // A database assigned in the inspector is kept, and the skin flag is then ignored.
            if (!database)
            {
                database = _useDebugSkin ? Manager.data.formControlDatabaseDebug : Manager.data.formControlDatabaseGame;
            }

            // Clearing both keeps the fields list in step with what is actually under the
            // container.
            container.destroyChildren();
            fields.Clear();
        }
        public void addControl(RectTransform _controlTransform, bool _worldPositionStays = true)
        {
            _controlTransform.SetParent(container, _worldPositionStays);
            // Reset after reparenting, because keeping the world position changes local scale to
            // match the new parent.
            _controlTransform.localScale = Vector3.one;
        }
        public void addField(BaseField _field, bool _worldPositionStays = true)
        {
            // Every field placed in a form has its raw value text turned off.
            _field.showRawValue = false;
            fields.Add(_field);
            addControl(_field.transform, _worldPositionStays);
        }
        public void addSpace(float _space = 10)
        {
            var c = database.newSpace(_space);
            addControl(c.transform.castTo<RectTransform>());
        }
        /// <summary>
        /// Called from the setValue hooks that the add methods attach after the database has added
        /// the caller's setter, so the model is already updated when these listeners run.
        /// </summary>
        void callOnChanged(BaseField _field)
        {
            if (onChanged != null)
            {
                onChanged.Invoke();
            }
            if (onFieldChanged != null)
            {
                onFieldChanged.Invoke(_field);
            }
        }
        public void sync()
        {
            // Refreshes each tracked field from its source, then raises onChanged once;
            // onFieldChanged is not raised, since no single field caused the change.
            for (int i = 0; i < fields.Count; i++)
            {
                fields[i].sync();
            }
            if (onChanged != null)
            {
                onChanged.Invoke();
            }
        }
        public void select([NotNull] MonoBehaviour _delaySelectOwner, GameObject _field = null)
        {
            // The coroutine waits until the end of the frame before selecting, and it runs on the
            // given owner, which must be an active MonoBehaviour for StartCoroutine to start it.
            _delaySelectOwner.StartCoroutine(delaySelect(_field));
        }
        public void selectJump(int _jumpIndex)
        {
            // Clamps the target to the field range: from index 2 with 5 fields, a jump of +4 lands
            // on 4, and with nothing selected (-1) a jump of +1 gives 0.
            int selectedIndex = Mathf.Clamp(getSelectedIndex() + _jumpIndex, 0, fields.Count - 1);

            select(fields[selectedIndex].gameObject);
        }
        IEnumerator delaySelect(GameObject _field)
        {
            yield return Wait.forEndOfFrame;
            select(_field);
        }
        public void select(GameObject _field = null)
        {
            var e = EventSystem.current;
            // With no target given, focus goes to the first interactable field; if no field is
            // interactable, null is passed and the selection is cleared.
            if (!_field)
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    var field = fields[i];
                    if (!field.interactable)
                    {
                        continue;
                    }
                    _field = field.gameObject;
                    break;
                }
            }
            e.SetSelectedGameObject(_field);
        }
        public void select([NotNull] MonoBehaviour _delaySelectOwner, int _index)
        {
            // An out-of-range index becomes null, which after the delay falls back to the first
            // interactable field.
            GameObject field = _index >= 0 && _index < fields.Count ? fields[_index].gameObject : null;
            select(_delaySelectOwner, field);
        }
        public void select(int _index)
        {
            GameObject field = _index >= 0 && _index < fields.Count ? fields[_index].gameObject : null;
            select(field);
        }
        /// <summary>
        /// Returns -1 when focus is on something other than a tracked field, or on nothing.
        /// </summary>
        public int getSelectedIndex()
        {
            var e = EventSystem.current;
            GameObject selected = e.currentSelectedGameObject;
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                if (selected == field.gameObject)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the first tracked field of type T in add order, or null when none matches.
        /// </summary>
        public T getField<T>() where T : BaseField
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                if (field is T)
                {
                    return (T)field;
                }
            }
            return null;
        }
        public Text addLabel(string _label)
        {
            var c = database.newLabel(_label);
            addControl(c.transform.castTo<RectTransform>());
            return c.label;
        }
        public ButtonField addButton(string _label, UnityAction _onClick)
        {
            var c = database.newButton(_label, _onClick);
            addField(c);
            return c;
        }

        public LabelField addLabelField(string _label, Func<string> _getValue)
        {
            var c = database.newLabelField(_label, _getValue);
            addField(c);
            return c;
        }

        public ToggleField addToggleField(string _label, Func<bool> _getValue, Action<bool> _setValue)
        {
            var c = database.newToggleField(_label, _getValue, _setValue);
            // Added after the database's setter, so the caller's setter runs first and onChanged
            // listeners see the new value.
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }

        public FloatSliderField addFloatSliderField(string _label, Func<float> _getValue, Action<float> _setValue, float _min = 0f, float _max = 1f)
        {
            var c = database.newFloatSliderField(_label, _getValue, _setValue, _min, _max);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }
        public FloatSliderField addPercentSliderField(string _label, Func<float> _getValue, Action<float> _setValue, float _min = 0f, float _max = 1f)
        {
            var c = database.newPercentSliderField(_label, _getValue, _setValue, _min, _max);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }

        public IntSliderField addIntSliderField(string _label, Func<int> _getValue, Action<int> _setValue, int _min = 0, int _max = 10)
        {
            var c = database.newIntSliderField(_label, _getValue, _setValue, _min, _max);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }

        public EnumField addEnumField(string _label, Func<int> _getValue, Action<int> _setValue, int[] _values, string[] _labels)
        {
            var c = database.newEnumField(_label, _getValue, _setValue, _values, _labels);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }
        public EnumField addEnumField(string _label, Func<int> _getValue, Action<int> _setValue, Type _enumType)
        {
            var c = database.newEnumField(_label, _getValue, _setValue, _enumType);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }
        public EnumField addEnumField<TEnum>(string _label, Func<TEnum> _getValue, Action<TEnum> _setValue) where TEnum : struct
        {
            var c = database.newEnumField(_label, _getValue, _setValue);
            c.setValue += (value) =>
            {
                callOnChanged(c);
            };
            addField(c);
            return c;
        }
        /// <summary>
        /// The getter is set here rather than by the database, and no change hook is attached.
        /// </summary>
        public UserField addUserField(string _label, Func<PlatformManager.User> _getValue)
        {
            var c = database.newUserField(_label);
            c.getValue = _getValue;
            addField(c);
            return c;
        }

        public ControlsDisplayField addControlDisplay(string _move, string _seasons, string _yap, string _jump)
        {
            var c = database.newControlDisplay(_move, _seasons, _yap, _jump);
            // Passing false keeps the prefab's local layout rather than its world position when it
            // is reparented.
            addField(c, false);
            return c;
        }
        public ExtraDisplayField addExtraDisplay()
        {
            var c = database.newExtraDisplay();
            addField(c, false);
            return c;
        }

        public ControlsKeyboardDisplayField addControlKeyboardDisplay(string _move, string _seasons, string _yap, string _jump)
        {
            var c = database.newControlKeyboardDisplay(_move, _seasons, _yap, _jump);
            addField(c, false);
            return c;
        }

        public void addTriggerSounds(Component _component, UnityAction<BaseEventData> _onMove, UnityAction<BaseEventData> _onSubmit = null)
        {
            // The debug skin gets no trigger sounds.
            if (useDebugSkin) { return; }
            // The component must already carry an EventTrigger; each call appends new entries, so
            // calling twice adds the callbacks twice.
            var et = _component.GetComponent<EventTrigger>();
            var entry = new EventTrigger.Entry() { eventID = EventTriggerType.Move, callback = new EventTrigger.TriggerEvent() };
            entry.callback.AddListener(_onMove);
            et.triggers.Add(entry);

            if (_onSubmit == null) { return; }
            var entrySubmit = new EventTrigger.Entry() { eventID = EventTriggerType.Submit, callback = new EventTrigger.TriggerEvent() };
            entrySubmit.callback.AddListener(_onSubmit);
            et.triggers.Add(entrySubmit);
        }
    }

}
