using System;
using System.Reflection;
using UnityEngine;

namespace ZaltaTia
{
    /// <summary>
    /// Shows, hides or disables the field in the inspector depending on the bool member named
    /// field; inverted applies the rule when that member is false.
    /// </summary>
    public class DependsOnAttribute : PropertyAttribute
    {
        public enum Mode
        {
            Visible,
            Show,
            Hide,
            Disable,
            disableIfFalse,
            True,
        }

        public readonly string field;
        public readonly Mode mode;
        public readonly bool inverted;
        public readonly bool indent;

        public DependsOnAttribute(string _field) : this(_field, default(Mode))
        {
        }

        public DependsOnAttribute(string _field, bool _inverted) : this(_field, default(Mode), _inverted)
        {
        }

        public DependsOnAttribute(string _field, Mode _mode, bool _inverted = false, bool _indent = false)
        {
            field = _field;
            mode = _mode;
            inverted = _inverted;
            indent = _indent;
        }
    }

    /// <summary>
    /// DependsOn with the condition inverted.
    /// </summary>
    public class DependsOnNotAttribute : DependsOnAttribute
    {
        public DependsOnNotAttribute(string _field) : base(_field, default(Mode), true)
        {
        }

        public DependsOnNotAttribute(string _field, Mode _mode) : base(_field, _mode, true)
        {
        }
    }

    /// <summary>
    /// Inspector label of a field or of an enum value, with its tooltip.
    /// </summary>
    public class LabelAttribute : PropertyAttribute
    {
        public readonly string label;
        public readonly string tooltip;

        public LabelAttribute(string _label) : this(_label, null)
        {
        }

        public LabelAttribute(string _label, string _tooltip)
        {
            label = _label;
            tooltip = _tooltip;
        }

        /// <summary>
        /// One label per value, in the order of Enum.GetValues: the Label of the value, else its name.
        /// </summary>
        public static string[] getEnumLabels(Type _enumType)
        {
            int[] values;
            string[] labels;
            getEnumValuesAndLabels(_enumType, out values, out labels);
            return labels;
        }

        public static void getEnumValuesAndLabels(Type _enumType, out int[] _values, out string[] _labels)
        {
            Array enumValues = Enum.GetValues(_enumType);
            _values = new int[enumValues.Length];
            _labels = new string[enumValues.Length];
            for (int i = 0; i < enumValues.Length; ++i)
            {
                object value = enumValues.GetValue(i);
                string name = Enum.GetName(_enumType, value);
                LabelAttribute attribute = _enumType.GetField(name).GetCustomAttribute<LabelAttribute>();
                _values[i] = Convert.ToInt32(value);
                _labels[i] = attribute != null ? attribute.label : name;
            }
        }
    }

    /// <summary>
    /// The field references an object that implements interfaceType, picked among refType objects.
    /// </summary>
    public class InterfaceAttribute : PropertyAttribute
    {
        public readonly Type interfaceType;
        public readonly ObjectRefType refType;

        public InterfaceAttribute(Type _interfaceType) : this(_interfaceType, ObjectRefType.Both)
        {
        }

        public InterfaceAttribute(Type _interfaceType, ObjectRefType _refType)
        {
            interfaceType = _interfaceType;
            refType = _refType;
        }
    }

    /// <summary>
    /// The field references an asset, not a scene object.
    /// </summary>
    public class AssetAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// The field references a scene object, not an asset.
    /// </summary>
    public class SceneObjectAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Range a value is checked against; max defaults to no bound.
    /// </summary>
    public class ValidatorRangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public ValidatorRangeAttribute(float _min) : this(_min, float.PositiveInfinity)
        {
        }

        public ValidatorRangeAttribute(float _min, float _max)
        {
            min = _min;
            max = _max;
        }
    }

    /// <summary>
    /// Draws the members of a serialized class or array inline, without a foldout.
    /// </summary>
    public class FlattenAttribute : PropertyAttribute
    {
        public readonly bool showLabel;

        public FlattenAttribute() : this(true)
        {
        }

        public FlattenAttribute(bool _showLabel)
        {
            showLabel = _showLabel;
        }
    }

    /// <summary>
    /// Shows the field only while the bool member named field is true (false when inverted).
    /// </summary>
    public class VisibleOnAttribute : PropertyAttribute
    {
        public readonly string field;
        public readonly bool inverted;

        public VisibleOnAttribute(bool _inverted) : this(null, _inverted)
        {
        }

        public VisibleOnAttribute(string _field, bool _inverted)
        {
            field = _field;
            inverted = _inverted;
        }
    }

    public class VisibleOnNotAttribute : VisibleOnAttribute
    {
        public VisibleOnNotAttribute(string _field) : base(_field, true)
        {
        }
    }

    /// <summary>
    /// A Color field edited with its alpha.
    /// </summary>
    public class ColorAlphaAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// The label of the field is given by the field's own value.
    /// </summary>
    public class CustomLabelAttribute : PropertyAttribute
    {
        public readonly bool showFoldout;

        public CustomLabelAttribute() : this(true)
        {
        }

        public CustomLabelAttribute(bool _showFoldout)
        {
            showFoldout = _showFoldout;
        }
    }

    /// <summary>
    /// Area an AnimationCurve is edited in.
    /// </summary>
    public class CurveRangeAttribute : PropertyAttribute
    {
        public readonly Rect range;

        public CurveRangeAttribute(float _x, float _y, float _width, float _height)
        {
            range = new Rect(_x, _y, _width, _height);
        }
    }

    /// <summary>
    /// A bool edited as two radio buttons, labelled for false and for true.
    /// </summary>
    public class RadioButtonAttribute : PropertyAttribute
    {
        public readonly string labelFalse;
        public readonly string labelTrue;

        public RadioButtonAttribute(string _labelFalse, string _labelTrue)
        {
            labelFalse = _labelFalse;
            labelTrue = _labelTrue;
        }
    }

    /// <summary>
    /// Adds a button under the field that calls the method of the component.
    /// </summary>
    public class FieldButtonAttribute : PropertyAttribute
    {
        public readonly string method;
        public readonly string label;

        public FieldButtonAttribute(string _method, string _label)
        {
            method = _method;
            label = _label;
        }
    }

    /// <summary>
    /// The string field holds an id of the text database.
    /// </summary>
    public class DatabaseTextIdAttribute : PropertyAttribute
    {
    }

    public class BloomParametersAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// A Vector4 edited as four fields, on one line unless allowExpand.
    /// </summary>
    public class Vector4Attribute : PropertyAttribute
    {
        public bool allowExpand = true;
    }

    /// <summary>
    /// Base of the attributes that mark the definition fields of the season components.
    /// </summary>
    public abstract class BasePropertyAttribute : PropertyAttribute
    {
    }
}
