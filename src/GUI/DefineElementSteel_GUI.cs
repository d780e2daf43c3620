/*
 * A sub-component for the Define Element switcher that builds an Element_Steel from a
 * cross-section name, a material name, a length and an optional relative weight. Setup registers
 * the four inputs in the order SolveInstance reads them and then marks the fourth as optional.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class DefineElementSteel_GUI : SubComponent
    {
        public override string name()
        {
            return "Steel";
        }

        public override string display_name()
        {
            return "Steel";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Define Element.");
            unit.Icon = Properties.Resources.Plugin_Symbols_222_12;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_String(), "Cross Ssection", "CS", "Cross Section.");
            unit.RegisterInputParam(new Param_String(), "Material", "M", "Material.");
            unit.RegisterInputParam(new Param_Number(), "Length", "L", "Element length.");
            unit.RegisterInputParam(new Param_Number(), "Weight", "W", "Relative weights to sort the cross sections, such as kgCO2/m or kg/m.");
            // Index 3 is the Weight input registered just above. Marking it optional lets the
            // component solve without it.
            unit.Inputs[3].Parameter.Optional = true;
            unit.RegisterOutputParam(new Param_Pug(), "Element", "E", "Steel element.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            string crosec = "";
            string material = "";
            double length = 0;
            double weight = 0;
            // Cross section, material and length are required; if any one is missing, the solve
            // returns a warning and no output.
            if (!DA.GetData(0, ref crosec) || !DA.GetData(1, ref material) || !DA.GetData(2, ref length))
            {
                msg = "Check cross section, material and length. ";
                return;
            }
            // Whether a weight was supplied decides the constructor, so an absent weight uses the
            // three-argument overload instead of passing the zero default.
            if (DA.GetData(3, ref weight))
            {
                // The constructor takes the material before the cross section, the reverse of the
                // input order.
                DA.SetData(0, new Element_Steel(material, crosec, length, weight));
            }
            else
            {
                DA.SetData(0, new Element_Steel(material, crosec, length));
            }
        }
    }
}
