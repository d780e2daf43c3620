/*
 * Switcher component that hosts the Classification and Regression training units, selected through
 * the Type of Component menu. Before any unit runs, it checks the license expiration for the
 * owning document's file path. When that check fails it shows the returned message and stops.
 * Otherwise it runs the subcomponent whose name matches the selected unit and adds any message
 * that unit returns.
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
using Pug.Utilities;

namespace Pug.GUI
{
    public class SupervisedLearning_GUI : GH_SwitcherComponent
    {

        /// <summary>
        /// Order matters: the first entry, Classification, is the default unit.
        /// </summary>
        List<SubComponent> subcomponents_ = new List<SubComponent>();

        public SupervisedLearning_GUI() : base("SL Agent", "SL",
            "Train a neural network to solve a Supervised Learning task.",
            "Pug", "2. Agents")
        {
            Hidden = true;
        }

        public override IEnumerable<string> Keywords
        {
            get { return new string[] { "tensor", "construct" }; }
        }


        public override string UnitMenuName => "Type of Component";

        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            subcomponents_.Add(new SupervisedLearningClassification_GUI());
            subcomponents_.Add(new SupervisedLearningRegression_GUI());
            foreach (SubComponent sub in subcomponents_)
            {
                sub.registerEvaluationUnits(mngr);
            }

        }


        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {

            // check license expiration date
            string message = "";
            // The check runs on every solution, even when no unit is selected.
            if (!License.CheckExpirationDate(OnPingDocument().FilePath, out message))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);
                return;
            }

            if (unit is null)
                return;

            foreach (SubComponent comp in subcomponents_)
            {
                if (unit.Name.Equals(comp.name()))
                {
                    // Units report problems through message and level; an empty message means no
                    // runtime message is added.
                    comp.SolveInstance(DA, out string runtimeMessage, out GH_RuntimeMessageLevel level);
                    if (runtimeMessage != "")
                    {
                        AddRuntimeMessage(level, runtimeMessage + "It may cause errors.");
                    }
                    return;
                }
            }

            // Reached only when no subcomponent's name matches the selected unit.
            throw new Exception("Invalid sub-component");

        }




        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid { get { return new Guid("33a5665d-48d4-4017-a9d8-583b0a1d34da"); } }



    }
}
