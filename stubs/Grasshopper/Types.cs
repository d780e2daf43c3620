// Stand-in for Grasshopper's data types (Grasshopper.Kernel.Types): the goo wrappers that carry
// values between parameters, and the conversions between them.
using System;
using System.Collections.Generic;
using System.Globalization;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }

        string TypeName { get; }

        string TypeDescription { get; }

        IGH_Goo Duplicate();

        /// <summary>
        /// Takes its value from source; false when source cannot become this type.
        /// </summary>
        bool CastFrom(object source);

        /// <summary>
        /// Gives its value as a Q; false when it cannot.
        /// </summary>
        bool CastTo<Q>(ref Q target);

        /// <summary>
        /// The plain .NET value inside.
        /// </summary>
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public GH_Goo()
        {
        }

        public GH_Goo(T value)
        {
            Value = value;
        }

        public virtual T Value { get; set; }

        public abstract bool IsValid { get; }

        public abstract string TypeName { get; }

        public abstract string TypeDescription { get; }

        public abstract IGH_Goo Duplicate();

        public abstract override string ToString();

        /// <summary>
        /// Grasshopper's GH_Goo&lt;T&gt;.CastFrom returns false unless a subclass overrides it.
        /// This stub instead converts through Conversion.To, so each goo type here accepts any
        /// source that Conversion.To can turn into T. For example, the string "2.5" becomes the
        /// GH_Number value 2.5, and the double 1.0 becomes the GH_Integer value 1.
        /// </summary>
        public virtual bool CastFrom(object source)
        {
            if (!Conversion.To(source, out T value))
            {
                return false;
            }
            Value = value;
            return true;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (!Conversion.To(Value, out Q value))
            {
                return false;
            }
            target = value;
            return true;
        }

        public virtual object ScriptVariable()
        {
            return Value;
        }

        /// <summary>
        /// In this stub, Write and Read report success but store nothing, and none of the goo types
        /// here override them, so no value survives a save and reload. Grasshopper's built-in types
        /// such as GH_Number write their value to the archive and read it back.
        /// </summary>
        public virtual bool Write(GH_IWriter writer)
        {
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            return true;
        }
    }

    /// <summary>
    /// Turns a plain value into the type asked for: the value itself, its text, a number or
    /// boolean converted from it, or a goo built from it.
    /// </summary>
    internal static class Conversion
    {
        public static bool To<Q>(object value, out Q result)
        {
            result = default;
            if (value is Q same)
            {
                result = same;
                return true;
            }
            if (value == null)
            {
                return false;
            }
            Type type = typeof(Q);
            if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                var goo = (IGH_Goo)Activator.CreateInstance(type);
                if (!goo.CastFrom(value))
                {
                    return false;
                }
                result = (Q)goo;
                return true;
            }
            if (type == typeof(string))
            {
                result = (Q)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }
            if (type.IsPrimitive && value is IConvertible)
            {
                try
                {
                    result = (Q)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return false;
                }
            }
            return false;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number()
        {
        }

        public GH_Number(double value) : base(value)
        {
        }

        public override bool IsValid => !double.IsNaN(Value);

        public override string TypeName => "Number";

        public override string TypeDescription => "A double precision floating point number";

        public override IGH_Goo Duplicate() => new GH_Number(Value);

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer()
        {
        }

        public GH_Integer(int value) : base(value)
        {
        }

        public override bool IsValid => true;

        public override string TypeName => "Integer";

        public override string TypeDescription => "A 32-bit signed integer";

        public override IGH_Goo Duplicate() => new GH_Integer(Value);

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String()
        {
        }

        public GH_String(string value) : base(value)
        {
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Text";

        public override string TypeDescription => "A string of characters";

        public override IGH_Goo Duplicate() => new GH_String(Value);

        public override string ToString() => Value;
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean()
        {
        }

        public GH_Boolean(bool value) : base(value)
        {
        }

        public override bool IsValid => true;

        public override string TypeName => "Boolean";

        public override string TypeDescription => "A true or false value";

        public override IGH_Goo Duplicate() => new GH_Boolean(Value);

        public override string ToString() => Value ? "True" : "False";
    }

    /// <summary>
    /// Carries any object on a generic parameter.
    /// </summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper()
        {
        }

        public GH_ObjectWrapper(object value) : base(value)
        {
        }

        public override bool IsValid => Value != null;

        public override string TypeName => Value == null ? "Object" : Value.GetType().Name;

        public override string TypeDescription => "A wrapped object";

        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);

        public override string ToString() => Value == null ? "Null" : Value.ToString();
    }

    public class GH_Line : GH_Goo<Line>
    {
        public GH_Line()
        {
        }

        public GH_Line(Line value) : base(value)
        {
        }

        public override bool IsValid => Value.IsValid;

        public override string TypeName => "Line";

        public override string TypeDescription => "A line segment";

        public override IGH_Goo Duplicate() => new GH_Line(Value);

        public override string ToString() => Value.ToString();

        /// <summary>
        /// Also takes the text ToString gives, "x0,y0,z0,x1,y1,z1".
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (!(source is string text))
            {
                return base.CastFrom(source);
            }
            var coordinates = new List<double>();
            foreach (string part in text.Split(','))
            {
                if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out double coordinate))
                {
                    return false;
                }
                coordinates.Add(coordinate);
            }
            if (coordinates.Count != 6)
            {
                return false;
            }
            Value = new Line(coordinates[0], coordinates[1], coordinates[2], coordinates[3], coordinates[4], coordinates[5]);
            return true;
        }
    }
}
