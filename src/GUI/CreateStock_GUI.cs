/*
 * Hosts a Grasshopper switcher component whose unit menu chooses between the CreateStockSteel_GUI
 * and CreateStockBamboo_GUI sub-components. RegisterEvaluationUnits fills subcomponents_ and lets
 * each sub-component register its own unit with its inputs and outputs. SolveInstance later passes
 * the data access to the sub-component whose name matches the active unit. A non-empty message
 * returned by that sub-component is raised on this component at the level the sub-component chose.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class CreateStock_GUI : GH_SwitcherComponent
    {
        public override string UnitMenuName
        {
            get { return "Type of Component"; }
        }

        protected override string DefaultEvaluationUnit
        {
            get
            {
                // Reads the first registered sub-component, so RegisterEvaluationUnits must
                // already have filled subcomponents_. With the order used below, the default is
                // CreateStockSteel_GUI.
                return subcomponents_[0].name();
            }
        }
        List<SubComponent> subcomponents_ = new List<SubComponent>();
        public CreateStock_GUI()
          : base("Create Stock", "Stock", "Creates a stock of building elements.",
                "Pug", "5. Circularity")
        {
            Hidden = true;
        }

        /// <summary>
        /// Override Keywords property to include custom keywords.
        /// </summary>
        public override IEnumerable<string> Keywords
        {
            get
            {
                return new string[] { "stock", "create" }; // Add custom tab keywords
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager){ }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // The order of these Add calls decides which unit is the default.
            this.subcomponents_.Add(new CreateStockSteel_GUI());
            this.subcomponents_.Add(new CreateStockBamboo_GUI());

            foreach (SubComponent sub in subcomponents_)
                sub.registerEvaluationUnits(mngr);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            if (unit != null)
            {
                // call the appropriate SolveInstance depending on the active unit
                foreach (SubComponent sub in subcomponents_)
                {
                    // Names are compared exactly, so if two sub-components shared a name only the
                    // first could ever run.
                    if (unit.Name.Equals(sub.name()))
                    {
                        sub.SolveInstance(DA, out string runtimeMessage, out GH_RuntimeMessageLevel runtimeMessageLevel);
                        if (runtimeMessage != "")
                            AddRuntimeMessage(runtimeMessageLevel, runtimeMessage + "It may cause errors.");
                        return;
                    }
                }

                throw new Exception("Invalid sub-component");
            }
        }

        // GH Plugin params
        #region
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("33a5668d-48d4-4417-a9d8-583b0a1d34da");
            }
        }
        #endregion
    }
}
