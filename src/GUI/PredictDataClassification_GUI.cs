/*
 * Classification unit of the Predict Data switcher: it runs a trained ClassificationAgent on an
 * input tensor and outputs the most probable label of each sample together with all label
 * probabilities. Its static GetInputs reads and checks the agent and tensor, and loads weights
 * from an optional file. The Regression unit calls GetInputs too, so both units must keep Agent, X
 * and Path at inputs 0, 1 and 2. Predict returns probabilities flattened sample by sample, and
 * SolveInstance splits them into rows of Labels.Count values.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug.Agents;
using Rhino.Geometry;
using Pug.Utilities;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using Pug.UIWidgets;


using NumSharp;
using System.Drawing;
using Pug;
using Pug.Properties;
using Pug.Neural_Networks;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;

namespace Pug.GUI
{
    public class PredictDataClassification_GUI : SubComponent
    {
        public override string name()
        {
            return "Classification";
        }
        public override string display_name()
        {
            return "Classification";
        }
        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Classification.");


            unit.Icon = Resources.Ohne_Titel_10_4;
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


            unit.RegisterOutputParam(new Param_String(), "YPred", "YPred", "Predicted data.");
            unit.RegisterOutputParam(new Param_Number(), "Probability", "Prob", "Probability for each possible label to be the right one.");

            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "File Path to load neural network weights", GH_ParamAccess.item);

            // Path can stay empty; the agent then predicts with the weights it already holds.
            unit.Inputs[2].Parameter.Optional = true;

            // The Path input lives in this collapsed Load menu.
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

            if (!GetInputs(DA, "classification", out ClassificationAgent agent, out Tensor x, out msg))
                return;

            // One row of label probabilities per sample.
            float[] probabilities = agent.Predict(x).ToArray<float>();
            // Example: with 3 labels and probabilities [0.1, 0.7, 0.2, 0.5, 0.3, 0.2], the loop
            // runs for 2 samples. Sample 0 picks label 1 and sample 1 picks label 0.
            int n = agent.Labels.Count;
            List<string> y_pred = new List<string>();
            GH_Structure<GH_Number> prob = new GH_Structure<GH_Number>();
            for (int i = 0; i < probabilities.Length / n; i++)
            {
                int best = 0;
                for (int j = 0; j < n; j++)
                {
                    // Each sample's probabilities go to its own branch {i} of the tree, in label
                    // order.
                    prob.Append(new GH_Number(probabilities[i * n + j]), new GH_Path(i));
                    // Strict greater-than keeps the lowest index when probabilities tie.
                    if (probabilities[i * n + j] > probabilities[i * n + best])
                        best = j;
                }
                y_pred.Add(agent.Labels[best]);
            }

            DA.SetDataList(0, y_pred);
            DA.SetDataTree(1, prob);
        }

        /// <summary>
        /// Reads the agent and the X tensor at inputs 0 and 1 and, when Path (input 2) is given,
        /// loads the agent's weights from it; false with a message when either can't be used.
        /// </summary>
        internal static bool GetInputs<T>(IGH_DataAccess DA, string kind, out T agent, out Tensor x, out string msg) where T : Agent
        {
            msg = "";
            GH_Pug ipa = new GH_Pug();
            // The GetData results aren't checked; a value of another type becomes null through the
            // as casts, and the null checks below catch it.
            DA.GetData(0, ref ipa);
            agent = ipa.Value as T;
            GH_Pug ipx = new GH_Pug();
            DA.GetData(1, ref ipx);
            x = ipx.Value as Tensor;
            if (agent == null)
            {
                msg = "Input agent is not a " + kind + " agent. ";
                return false;
            }
            if (x == null)
            {
                msg = "Input tensor is null. ";
                return false;
            }

            // Weights are loaded on every solution that has a path, before the caller predicts.
            string path = "";
            if (DA.GetData(2, ref path))
                agent.Load(path);
            return true;
        }
    }
}
