/*
 * Steel option of the Update Stock switcher. Its single optional Pug input is passed straight to
 * its output, and msg stays empty, so the switcher reports nothing.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class UpdateStockSteel_GUI_OBSOLETE : SubComponent
    {
        /// <summary>
        /// "Steel" is the unit name the switcher matches when routing the solve.
        /// </summary>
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
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Valid Elements.");
            unit.Icon = Properties.Resources.Plugin_Symbols_222_18;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {
        }

        protected void Setup(EvaluationUnit unit)
        {
            // The input is optional, so the component solves with nothing connected.
            unit.RegisterInputParam(new Param_Pug(), "null", "null", "null.", GH_ParamAccess.item);
            unit.Inputs[0].Parameter.Optional = true;
            unit.RegisterOutputParam(new Param_Pug(), "null", "null", "null.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug placeholder = null;
            // When no value arrives, the output is left unset.
            if (DA.GetData(0, ref placeholder))
            {
                DA.SetData(0, placeholder);
            }
        }
    }
}
