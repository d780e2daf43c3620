/*
 * Hosts a switcher component for updating a stock, with a steel unit and a bamboo unit chosen from
 * its menu. RegisterEvaluationUnits creates UpdateStockSteel_GUI and UpdateStockBamboo_GUI and
 * lets each register its unit, inputs and outputs. SolveInstance then dispatches to the
 * sub-component whose name equals the active unit's name. A sub-component's warning is raised here
 * with a fixed note appended.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class UpdateStock_GUI : GH_SwitcherComponent
    {
        public override string UnitMenuName
        {
            get { return "Type of Component"; }
        }

        protected override string DefaultEvaluationUnit
        {
            get
            {
                // Relies on RegisterEvaluationUnits having run first. The steel unit is added
                // first, so it is the default.
                return subcomponents_[0].name();
            }
        }
        List<SubComponent> subcomponents_ = new List<SubComponent>();
        public UpdateStock_GUI()
          : base("Update Stock", "Update", "Update stock by using a certain element for the provided structural member.",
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
                // Search keywords offered alongside the component name.
                return new string[] { "elements", "valid" }; // Add custom tab keywords
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager){ }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // The Add order fixes the default unit; steel must stay first for
            // DefaultEvaluationUnit to keep returning the steel unit.
            this.subcomponents_.Add(new UpdateStockSteel_GUI());
            this.subcomponents_.Add(new UpdateStockBamboo_GUI());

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
                    // Compared by exact name. The two shown sub-components have distinct names,
                    // Steel and Bamboo.
                    if (unit.Name.Equals(sub.name()))
                    {
                        sub.SolveInstance(DA, out string runtimeMessage, out GH_RuntimeMessageLevel runtimeMessageLevel);
                        if (runtimeMessage != "")
                            AddRuntimeMessage(runtimeMessageLevel, runtimeMessage + "It may cause errors.");
                        return;
                    }
                }

                // Thrown only when the active unit matches none of the registered names.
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
                return new Guid("6020f546-40d8-4214-80cb-1a0d85b9cba8");
            }
        }
        #endregion
    }
}
