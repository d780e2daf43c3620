/*
 * Regression unit of the Predict Data switcher: it runs a trained RegressionAgent on an input
 * tensor and outputs one number per sample. It shares input reading and weight loading with the
 * Classification unit through GetInputs. Its Agent, X and Path inputs must therefore stay at
 * indexes 0, 1 and 2 in this registration order.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug.Agents;
using Rhino.Geometry;
using Pug.Utilities;
using Grasshopper.Kernel.Parameters;
using Pug.Properties;
using Pug.Neural_Networks;
using System.Linq;

using Grasshopper;
using Pug.UIWidgets;



using NumSharp;
using Pug;

namespace Pug.GUI
{
    public class PredictDataRegression_GUI : SubComponent
    {
        public override string name()
        {
            return "Regression";
        }
        public override string display_name()
        {
            return "Regression";
        }
        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Regression.");


            unit.Icon = Resources.Ohne_Titel_10_2;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }

        protected void Setup(EvaluationUnit unit)
        {

            unit.RegisterInputParam(new Param_Pug(), "Agent", "Agent", "Agent with trained Neural Network.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input data tensor.", GH_ParamAccess.item);

            unit.RegisterOutputParam(new Param_Number(), "Values", "Val", "Predicted values.");

            // Although registered after the output, Path still becomes input 2, the index
            // GetInputs reads the path from.
            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "File Path to load neural network weights", GH_ParamAccess.item);



            // Without a path the agent predicts with the weights it already holds.
            unit.Inputs[2].Parameter.Optional = true;

            GH_ExtendableMenu menu4 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu4.Name = "Load";
            menu4.Collapse();
            unit.AddMenu(menu4);
            foreach (int i in new int[] { 2 })
            {
                menu4.RegisterInputPlug(unit.Inputs[i]);
            }

        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            // The type argument RegressionAgent makes GetInputs reject agents of any other kind,
            // with a message naming regression.
            if (!PredictDataClassification_GUI.GetInputs(DA, "regression", out RegressionAgent agent, out Tensor x, out msg))
                return;

            // One predicted value a sample.
            DA.SetDataList(0, agent.Predict(x).ToArray<float>().Select(v => (double)v));
        }

    }
}
