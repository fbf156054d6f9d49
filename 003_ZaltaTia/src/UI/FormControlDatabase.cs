/*
 * A ScriptableObject holding one prefab per kind of control, with factory methods that instantiate
 * a prefab and fill in its label, bounds, getter and setter. Form calls these to create its
 * controls and then parents them itself; only the in-game control hints are placed here, under the
 * given canvas. Enum fields are set up inside the callback passed to instantiate, while the other
 * kinds are set up after instantiate returns.
 */
using ZaltaTia.Seasons;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZaltaTia.UI
{
    public abstract class FormControlDatabase : BaseScriptableObject
    {
        [SerializeField, Asset] InGameControlHint inGameGamepadControlHint;
        [SerializeField, Asset] InGameControlHint inGameKeyboardControlHint;
        [SerializeField, Asset] LayoutElement space;
        [SerializeField, Asset] LabelControl label;
        [SerializeField, Asset] ButtonField button;
        [SerializeField, Asset] LabelField labelField;
        [SerializeField, Asset] ToggleField toggleField;
        [SerializeField, Asset] FloatSliderField floatSliderField;
        [SerializeField, Asset] FloatSliderField percentSliderField;
        [SerializeField, Asset] IntSliderField intSliderField;
        [SerializeField, Asset] EnumField enumField;
        [SerializeField, Asset] UserField userField;
        [SerializeField, Asset] ControlsDisplayField controlDisplay;
        [SerializeField, Asset] ExtraDisplayField extraDisplay;
        [SerializeField, Asset] ControlsKeyboardDisplayField controlKeyboardDisplay;

        public InGameControlHint newInGameGamepadControlHint(Canvas _canvas)
        {
            var c = BaseMonoBehaviour.instantiate(inGameGamepadControlHint);
            var t = c.root;
            // The hint's root is parented, not the component's own transform, and
            // worldPositionStays is false so its layout relative to the canvas comes from the
            // prefab.
            t.SetParent(_canvas.transform, false);
            return c;
        }
        public InGameControlHint newInGameKeyboardControlHint(Canvas _canvas)
        {
            var c = BaseMonoBehaviour.instantiate(inGameKeyboardControlHint);
            var t = c.root;
            t.SetParent(_canvas.transform, false);
            return c;
        }
        public LayoutElement newSpace(float _height)
        {
            var c = BaseMonoBehaviour.instantiate(space);
            // The spacer's height comes only from preferredHeight on its LayoutElement.
            c.preferredHeight = _height;
            return c;
        }


        public LabelControl newLabel(string _label)
        {
            var c = BaseMonoBehaviour.instantiate(label);
            c.label.text = _label;
            return c;
        }
        public ButtonField newButton(string _label, UnityAction _onClick)
        {
            var c = BaseMonoBehaviour.instantiate(button);
            c.label.text = _label;
            c.onClick.AddListener(_onClick);
            return c;
        }
        public LabelField newLabelField(string _label, Func<string> _getValue)
        {
            var c = BaseMonoBehaviour.instantiate(labelField);
            c.label.text = _label;
            c.getValue = _getValue;
            return c;
        }
        public ToggleField newToggleField(string _label, Func<bool> _getValue, Action<bool> _setValue)
        {
            var c = BaseMonoBehaviour.instantiate(toggleField);
            c.label.text = _label;
            c.getValue = _getValue;
            // setValue is combined with +=, so handlers added later, such as Form's change hook,
            // run after this setter instead of replacing it.
            c.setValue += _setValue;
            return c;
        }
        public FloatSliderField newFloatSliderField(string _label, Func<float> _getValue, Action<float> _setValue, float _min = 0, float _max = 1)
        {
            var c = BaseMonoBehaviour.instantiate(floatSliderField);
            c.label.text = _label;
            c.minValue = _min;
            c.maxValue = _max;
            c.getValue = _getValue;
            c.setValue += _setValue;
            return c;
        }
        public FloatSliderField newPercentSliderField(string _label, Func<float> _getValue, Action<float> _setValue, float _min = 0, float _max = 1)
        {
            var c = BaseMonoBehaviour.instantiate(percentSliderField);
            c.label.text = _label;
            c.minValue = _min;
            c.maxValue = _max;
            c.getValue = _getValue;
            c.setValue += _setValue;
            return c;
        }
        public IntSliderField newIntSliderField(string _label, Func<int> _getValue, Action<int> _setValue, int _min = 0, int _max = 10)
        {
            var c = BaseMonoBehaviour.instantiate(intSliderField);
            c.label.text = _label;
            c.minValue = _min;
            c.maxValue = _max;
            c.getValue = _getValue;
            c.setValue += _setValue;
            return c;
        }
        public EnumField newEnumField(string _label, Func<int> _getValue, Action<int> _setValue, int[] _values, string[] _labels)
        {
            // EnumField.Awake reads m_availableValues to choose the first value and to enable or
            // disable the buttons, so here the list and bindings are set in the callback given to
            // instantiate rather than after it returns.
            return BaseMonoBehaviour.instantiate(enumField, (field) =>
            {
                field.setAvailableValues(_values, _labels);
                field.label.text = _label;
                field.getValue = _getValue;
                field.setValue += _setValue;
            });
        }
        public EnumField newEnumField(string _label, Func<int> _getValue, Action<int> _setValue, Type _enumType)
        {
            return BaseMonoBehaviour.instantiate(enumField, (field) =>
            {
                field.setAvailableValues(_enumType);
                field.label.text = _label;
                field.getValue = _getValue;
                field.setValue += _setValue;
            });
        }
        public EnumField newEnumField<TEnum>(string _label, Func<TEnum> _getValue, Action<TEnum> _setValue) where TEnum : struct
        {
            // Converts through object by unboxing, which needs an enum whose underlying type is
            // int; for example, an enum member with value 2 passes as 2 and is cast back from 2.
            // Other underlying types fail the unbox with InvalidCastException.
            return newEnumField(_label,
                _getValue: () => (int)(object)
                _getValue(),

                _setValue: (intValue) => _setValue((TEnum)(object)intValue),
                _enumType: typeof(TEnum));
        }
        /// <summary>
        /// Only the label is set here; Form.addUserField assigns getValue afterwards.
        /// </summary>
        public UserField newUserField(string _label)
        {
            var c = BaseMonoBehaviour.instantiate(userField);
            c.label.text = _label;
            return c;

        }
        public ControlsDisplayField newControlDisplay(string _move, string _seasons, string _yap, string _jump)
        {
            var c = BaseMonoBehaviour.instantiate(controlDisplay);
            // Both control-display kinds receive their four caption strings through
            // setControlsText.
            c.setControlsText(_move, _seasons, _yap, _jump);
            return c;
        }
        public ExtraDisplayField newExtraDisplay()
        {
            var c = BaseMonoBehaviour.instantiate(extraDisplay);
            return c;
        }
        public ControlsKeyboardDisplayField newControlKeyboardDisplay(string _move, string _seasons, string _yap, string _jump)
        {
            var c = BaseMonoBehaviour.instantiate(controlKeyboardDisplay);
            c.setControlsText(_move, _seasons, _yap, _jump);
            return c;
        }
    }

}
