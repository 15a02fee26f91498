// Stand-in for the Revit API (Autodesk.Revit.DB): Parameter, plain, for running the add-in outside Revit.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A named value on an element: either stored on the element (read from the model file) or
    /// built in, in which case it reads and writes the element's own state.
    /// </summary>
    public class Parameter
    {
        private object value;
        private readonly Func<object> getter;
        private readonly Action<object> setter;

        internal Parameter(Element owner, string name, StorageType type, object value, BuiltInParameter builtIn = BuiltInParameter.INVALID)
        {
            Element = owner; Definition = new Definition(name); StorageType = type; this.value = value; BuiltIn = builtIn;
        }

        internal Parameter(Element owner, BuiltInParameter builtIn, string name, StorageType type, Func<object> get, Action<object> set = null)
            : this(owner, name, type, null, builtIn)
        {
            getter = get; setter = set;
        }

        internal BuiltInParameter BuiltIn { get; }
        /// <summary>A length, stored in feet and shown in millimetres.</summary>
        internal bool IsLength { get; set; }
        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly => getter != null && setter == null;
        public bool HasValue => Value != null;
        public ElementId Id => new ElementId(BuiltIn == BuiltInParameter.INVALID ? Definition.Name.GetHashCode() & 0x7fffffff : (int)BuiltIn);

        internal object Value => getter != null ? getter() : value;

        public double AsDouble() => Value == null || Value is string || Value is ElementId ? 0 : Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        public int AsInteger() => Value == null || Value is string || Value is ElementId ? (Value as ElementId)?.IntegerValue ?? 0 : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>The value as Revit shows it: lengths in millimetres, ids as the element's name.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
                case StorageType.Double:
                    if (Display != null) return Display();
                    var d = AsDouble();
                    return (IsLength ? Math.Round(d * 304.8) : Math.Round(d, 3)).ToString(CultureInfo.InvariantCulture) + (IsLength ? " mm" : "");
            }
            return null;
        }

        public bool Set(double v) => Assign(StorageType.Double, v);
        public bool Set(int v) => Assign(StorageType == StorageType.Double ? StorageType.Double : StorageType.Integer, StorageType == StorageType.Double ? (object)(double)v : v);
        public bool Set(string v) => Assign(StorageType.String, v);
        public bool Set(ElementId v) => Assign(StorageType.ElementId, v);

        /// <summary>Sets the value from the text Revit would accept; lengths are read in millimetres.</summary>
        public bool SetValueString(string text)
        {
            if (StorageType != StorageType.Double || !double.TryParse(text.Replace("mm", "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return false;
            return Set(IsLength ? d / 304.8 : d);
        }

        private bool Assign(StorageType type, object v)
        {
            if (type != StorageType)
                throw new Exceptions.InvalidOperationException("The parameter " + Definition.Name + " holds " + StorageType + ", not " + type + ".");
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The parameter " + Definition.Name + " is read-only.");
            Element?.Touch();
            if (setter != null) setter(v); else value = v;
            return true;
        }

        /// <summary>How the value shows in the project's units (AsValueString), where that is not mm or the plain number.</summary>
        internal Func<string> Display { get; set; }
    }
}
