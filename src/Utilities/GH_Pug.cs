/*
 * Wraps any IGrassPug object as Grasshopper goo so it can travel through component wires and be
 * saved in documents. Write stores the object as JSON bytes, Base64 encoded under the key
 * Object_bin, and Read reverses this when the key is present. Both then hand on to the base class.
 * Duplicate and the copy constructor wrap the same object rather than a copy, so a change made
 * through one wrapper shows in the other.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Text.Json;

namespace Pug.Utilities
{
    public class GH_Pug : GH_Goo<IGrassPug>
    {
        public GH_Pug()
        {

        }

        public GH_Pug(IGrassPug Pugobject)
        {
            Value = Pugobject;
        }


        public GH_Pug(GH_Pug other)
        {
            Value = other.Value;
        }

        public override IGH_Goo Duplicate()
        {
            return new GH_Pug(this);
        }

        /// <summary>
        /// Reports valid even when Value is null.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string TypeName
        {
            get
            {
                // Shows the runtime class name, so a wire displays, for example, Stock_Steel
                // rather than a fixed label.
                return Value == null ? "Pug" : Value.GetType().Name;
            }
        }
        public override string TypeDescription
        {
            get
            {
                return "Pug Object";
            }
        }


        public override string ToString()
        {
            // The empty constructor leaves Value null.
            return Value == null ? "Null" : Value.ToString();
        }

        public override bool Write(GH_IWriter writer)
        {
            var Options = PugSerializer.GetInstance().Formatter;
            MemoryStream Aux = new MemoryStream();
            try
            {
                // Any serializer exception is rethrown before SetString runs, so a failed save
                // writes no Object_bin entry.
                JsonSerializer.Serialize(Aux, Value);
            }
            catch (Exception e)
            {
                throw e;
            }
            string Aux2 = Convert.ToBase64String(Aux.ToArray());
            writer.SetString("Object_bin", Aux2);

            return base.Write(writer);

        }

        public override bool Read(GH_IReader reader)
        {
            string Aux = "";
            // A missing key leaves Value as it was, and only the base data is read.
            if (reader.TryGetString("Object_bin", ref Aux))
            {
                var Options = PugSerializer.GetInstance().Formatter;
                byte[] Aux2 = Convert.FromBase64String(Aux);
                MemoryStream Aux3 = new MemoryStream(Aux2);
                try
                {
                    Aux3.Position = 0;
                    Value = JsonSerializer.Deserialize<IGrassPug>(Aux3);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return base.Read(reader);
        }

        /// <summary>
        /// Declines every cast, so this goo offers no conversions to other types.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            return false;
        }

        public static GH_Pug operator +(GH_Pug pug, GH_Number number)
        {
            return new GH_Pug();
        }

    }

}
