/*
 * Switcher component that hosts the Classification and Regression prediction units and lets the
 * user pick one from the Type of Component menu. It has no fixed inputs or outputs; each unit
 * registers its own. On each solution it finds the subcomponent whose name matches the selected
 * unit and runs it. Any message that unit returns becomes a runtime message.
 */
using Grasshopper.Kernel;
using Pug.Properties;

using System;

using System.Collections.Generic;
using Grasshopper;
using Pug.UIWidgets;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Types;
using NumSharp;

namespace Pug.GUI
{
    public class PredictData_GUI : GH_SwitcherComponent
    {

        /// <summary>
        /// The order of this list sets the default: the first entry, Classification, is the unit
        /// selected at start.
        /// </summary>
        List<SubComponent> subcomponents_ = new List<SubComponent>();

        public PredictData_GUI() : base("SL Predict Data", "Predict",
            "Predict data with a trained neural network.",
            "Pug", "2. Agents")
        {
            Hidden = true;
        }

        public override IEnumerable<string> Keywords
        {
            get { return new string[] { "tensor", "construct" }; }
        }


        public override string UnitMenuName => "Type of Component";

        /// <summary>
        /// Reads subcomponents_[0], so RegisterEvaluationUnits must already have filled the list.
        /// </summary>
        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            subcomponents_.Add(new PredictDataClassification_GUI());
            subcomponents_.Add(new PredictDataRegression_GUI());
            foreach (SubComponent sub in subcomponents_)
            {
                sub.registerEvaluationUnits(mngr);
            }

        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {

            // Nothing runs while no unit is selected.
            if (unit is null) return;

            foreach (SubComponent comp in subcomponents_)
            {
                if (unit.Name.Equals(comp.name()))
                {
                    // Units report problems through message and level, so the switcher adds them
                    // here with a common suffix.
                    comp.SolveInstance(DA, out string message, out GH_RuntimeMessageLevel level);
                    if (message != "")
                    {
                        AddRuntimeMessage(level, message + "It may cause errors.");
                    }
                    return;
                }
            }

            // Reached only when the selected unit name matches no subcomponent.
            throw new Exception("Invalid sub-component");

        }



        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid { get { return new Guid("b535fe91-3c46-4ef1-82f8-f1ac2037e9ba"); } }



    }
}
