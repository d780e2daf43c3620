/*
 * Switcher component that hosts stock-update sub-components, one evaluation unit each, and routes
 * every solve to the sub-component whose name matches the selected unit. It has no fixed
 * parameters because each unit registers its own. A sub-component's message, if any, becomes a
 * runtime message on this component.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class UpdateStock_GUI_OBSOLETE : GH_SwitcherComponent
    {
        public override string UnitMenuName => "Type of Component";

        /// <summary>
        /// Reads the first entry of subcomponents_, which is filled in RegisterEvaluationUnits.
        /// </summary>
        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        private List<SubComponent> subcomponents_ = new List<SubComponent>();

        public UpdateStock_GUI_OBSOLETE()
          : base("Update Stock", "Update", "Update stock by using a certain element for the provided structural member.", "Pug", "5. Circularity")
        {
            // Hidden turns off this component's viewport preview.
            Hidden = true;
        }

        public override IEnumerable<string> Keywords => new List<string>() { "elements", "valid" };

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // List order decides the default unit, because the first entry's name becomes
            // DefaultEvaluationUnit.
            subcomponents_.Add(new UpdateStockSteel_GUI());
            subcomponents_.Add(new UpdateStockBamboo_GUI_OBSOLETE());

            foreach (var sc in subcomponents_)
            {
                sc.registerEvaluationUnits(mngr);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            if (unit != null)
            {
                foreach (var sc in subcomponents_)
                {
                    // The first sub-component whose name equals the unit name handles the solve.
                    // An unmatched name throws, and a null unit does nothing.
                    if (unit.Name.Equals(sc.name()))
                    {
                        string error;
                        GH_RuntimeMessageLevel errorlevel;
                        sc.SolveInstance(DA, out error, out errorlevel);
                        if (error != "")
                            AddRuntimeMessage(errorlevel, error + "It may cause errors.");
                        return;
                    }
                }
                throw new Exception("Invalid sub-component");
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("67cd1d87-812e-4d12-bb8a-05407c19fba4");
    }
}
