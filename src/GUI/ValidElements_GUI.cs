/*
 * Hosts a switcher component that finds valid stock elements, with a steel unit and a bamboo unit
 * selectable from its menu. RegisterEvaluationUnits creates and registers both sub-components.
 * SolveInstance runs the one whose name equals the active unit's name and passes on its warning
 * with a fixed note added. The steel unit searches assignments for many members at once, while the
 * bamboo unit checks a single member against each culm.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class ValidElements_GUI : GH_SwitcherComponent
    {
        public override string UnitMenuName
        {
            get { return "Type of Component"; }
        }

        protected override string DefaultEvaluationUnit
        {
            get
            {
                // Valid only after RegisterEvaluationUnits has filled the list.
                // ValidElementsSteel_GUI is first, so it is the default.
                return subcomponents_[0].name();
            }
        }
        List<SubComponent> subcomponents_ = new List<SubComponent>();
        public ValidElements_GUI()
          : base("Valid Elements", "Valid", "Get valid elements for a certain part of the structure.",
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
                return new string[] { "elements", "valid" }; // Add custom tab keywords
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager){ }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // Adding steel first keeps it the default unit.
            this.subcomponents_.Add(new ValidElementsSteel_GUI());
            this.subcomponents_.Add(new ValidElementsBamboo_GUI());

            foreach (SubComponent sub in subcomponents_)
                sub.registerEvaluationUnits(mngr);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // No active unit means no work and no output.
            if (unit != null)
            {
                // call the appropriate SolveInstance depending on the active unit
                foreach (SubComponent sub in subcomponents_)
                {
                    if (unit.Name.Equals(sub.name()))
                    {
                        sub.SolveInstance(DA, out string runtimeMessage, out GH_RuntimeMessageLevel runtimeMessageLevel);
                        // For example, a failed steel search shows "No assignment of stock
                        // elements fits these members. It may cause errors."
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
                return new Guid("9e051a80-2c04-48e7-8aa9-bd2e52380d69");
            }
        }
        #endregion
    }
}
