/*
 * Stock-update switcher that pairs UpdateStockSteel_GUI_OBSOLETE with
 * UpdateStockBamboo_GUI_OBSOLETE. Each registers its own evaluation unit and parameters, and a
 * solve is forwarded to the one whose name() equals the active unit's name. Messages they return
 * appear on this component.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class UpdateStock_GUI_OBSOLETE_2 : GH_SwitcherComponent
    {
        public override string UnitMenuName => "Type of Component";
        /// <summary>
        /// Valid only after RegisterEvaluationUnits has filled the list; the steel entry, added
        /// first, is the default.
        /// </summary>
        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        private List<SubComponent> subcomponents_ = new List<SubComponent>();

        public UpdateStock_GUI_OBSOLETE_2()
          : base("Update Stock", "Update", "Update stock by using a certain element for the provided structural member.", "Pug", "5. Circularity")
        {
            // The preview of this component is switched off.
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
            // Registering each sub-component's units here gives the switcher a Steel unit and a
            // Bamboo unit, in that order.
            subcomponents_.Add(new UpdateStockSteel_GUI_OBSOLETE());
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
                    // Names are compared exactly, so a unit called "Bamboo" reaches the bamboo
                    // sub-component; no match throws "Invalid sub-component".
                    if (unit.Name.Equals(sc.name()))
                    {
                        string error;
                        GH_RuntimeMessageLevel errorlevel;
                        sc.SolveInstance(DA, out error, out errorlevel);
                        // An empty message means the sub-component succeeded. Otherwise the bamboo
                        // text, for example, is shown as the warning "Check the bamboo stock, the
                        // member and the culm index. It may cause errors."
                        if (error != "")
                            AddRuntimeMessage(errorlevel, error + "It may cause errors.");
                        return;
                    }
                }
                throw new Exception("Invalid sub-component");
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("f0843b28-abd3-48f2-be77-bdc8bf8ad994");
    }
}
