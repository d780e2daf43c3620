/*
 * Hosts a switcher component whose unit menu lets the user choose whether to define a steel or a
 * bamboo element. RegisterEvaluationUnits creates and registers the two sub-components.
 * SolveInstance looks up the one whose name equals the active unit's name and runs its
 * SolveInstance with the same data access. Warnings the sub-component returns are shown on this
 * host with a note added.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class DefineElement_GUI : GH_SwitcherComponent
    {
        public override string UnitMenuName
        {
            get { return "Type of Component"; }
        }

        protected override string DefaultEvaluationUnit
        {
            get
            {
                // Needs subcomponents_ to be filled already. The first entry,
                // DefineElementSteel_GUI, names the unit shown by default.
                return subcomponents_[0].name();
            }
        }
        List<SubComponent> subcomponents_ = new List<SubComponent>();
        public DefineElement_GUI()
          : base("Define Element", "Elem", "Defines a building elements.",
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
                return new string[] { "element", "define" }; // Add custom tab keywords
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager){ }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            this.subcomponents_.Add(new DefineElementSteel_GUI());
            this.subcomponents_.Add(new DefineElementBamboo_GUI());

            foreach (SubComponent sub in subcomponents_)
                sub.registerEvaluationUnits(mngr);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // With no active unit, nothing is computed and the outputs stay empty.
            if (unit != null)
            {
                // call the appropriate SolveInstance depending on the active unit
                foreach (SubComponent sub in subcomponents_)
                {
                    if (unit.Name.Equals(sub.name()))
                    {
                        sub.SolveInstance(DA, out string runtimeMessage, out GH_RuntimeMessageLevel runtimeMessageLevel);
                        // The shown sub-components end each message with a space, so a steel input
                        // failure, for example, becomes "Check cross section, material and length.
                        // It may cause errors."
                        if (runtimeMessage != "")
                            AddRuntimeMessage(runtimeMessageLevel, runtimeMessage + "It may cause errors.");
                        return;
                    }
                }

                // Reached only when no sub-component name matches the active unit.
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
                return new Guid("19989fde-7aeb-4f44-aa5c-42e1ae70c95a");
            }
        }
        #endregion
    }
}
