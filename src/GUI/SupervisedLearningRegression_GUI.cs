/*
 * Regression unit of the SL Agent switcher: it builds a RegressionAgent from hidden layer sizes or
 * an explicit ANN. When run is true it trains the agent on X and Y, optionally saves its weights,
 * and outputs a copy of the agent with its mean absolute error history. It reuses GetTensors and
 * GetTrainingData from the Classification unit. So run, X and Y must stay at inputs 0 to 2, and
 * the three hyperparameters must stay consecutive. The agent and error history are fields and
 * persist between solutions.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug.Agents;
using Rhino.Geometry;
using System.Collections.Generic;
using Pug.Utilities;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using Pug.UIWidgets;

using System.Windows.Forms;
using NumSharp;
using Pug;
using Pug.Properties;
using Pug.Neural_Networks;

namespace Pug.GUI
{
    public class SupervisedLearningRegression_GUI : SubComponent
    {

        /// <summary>
        /// One agent per unit instance, set up again by CreateAgent on each solution.
        /// </summary>
        RegressionAgent agent = new RegressionAgent();
        /// <summary>
        /// Error values from the last training, output again unchanged while run is false.
        /// </summary>
        List<double> mae = new List<double>();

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


            unit.Icon = Resources.Ohne_Titel_10_1;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }

        protected void Setup(EvaluationUnit unit)
        {

            // Input indexes: run 0, X 1, Y 2, Hidden 3, ANN 4, Path 5, Batch Size 6, Epochs 7,
            // Validation split 8. With no Labels input, everything after Y sits one index lower
            // than in the Classification unit.
            unit.RegisterInputParam(new Param_Boolean(), "run", "run", "run", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input training data tensor.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "Y", "Y", "Tensor with labels of training data.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Integer(), "Hidden", "H", "Size of hidden layers", GH_ParamAccess.list);

            unit.Inputs[3].Parameter.Optional = true;

            unit.RegisterOutputParam(new Param_Pug(), "Agent", "Agent", "Agent with trained Neural Network.");
            unit.RegisterOutputParam(new Param_Number(), "Mean Absolute Error", "Mae", "Mean Absolute Error history throughout training process.");

            unit.RegisterInputParam(new Param_Pug(), "ANN", "ANN", "Explicitly defined neural network.", GH_ParamAccess.item);


            unit.Inputs[4].Parameter.Optional = true;

            GH_ExtendableMenu menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Explicit ANN";
            List<int> menuIndexes = new List<int>();
            menuIndexes.Add(4);

            menu.Expand();
            unit.AddMenu(menu);
            foreach (int i in menuIndexes)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }

            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to save neural network weights", GH_ParamAccess.item);

            unit.Inputs[5].Parameter.Optional = true;

            GH_ExtendableMenu menux = new GH_ExtendableMenu(0, "Extendable Menu");
            menux.Name = "Save";
            // Unlike in the Classification unit, the Save menu starts collapsed.
            menux.Collapse();
            unit.AddMenu(menux);
            foreach (int i in new int[] { 5 })
            {
                menux.RegisterInputPlug(unit.Inputs[i]);
            }


            unit.RegisterInputParam(new Param_Integer(), "Batch Size", "Batch", "Batch size.", GH_ParamAccess.item, new GH_Integer(10));
            unit.RegisterInputParam(new Param_Integer(), "Epochs", "Epochs", "Epochs in training process.", GH_ParamAccess.item, new GH_Integer(2));
            unit.RegisterInputParam(new Param_Number(), "Validation split", "Val", "Way to predict the fit of a model to a hypothetical testing set when an explicit testing set is not available.", GH_ParamAccess.item, new GH_Number(0.2));

            unit.Inputs[6].Parameter.Optional = true;
            unit.Inputs[7].Parameter.Optional = true;
            unit.Inputs[8].Parameter.Optional = true;

            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(1, "Extendable Menu");
            menu2.Name = "Hyperparameters";
            menu2.Collapse();
            unit.AddMenu(menu2);
            foreach (int i in new int[] { 6, 7, 8 })
            {
                menu2.RegisterInputPlug(unit.Inputs[i]);
            }

        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            // GetTensors reads inputs 0 to 2, which line up with this unit's run, X and Y.
            if (!SupervisedLearningClassification_GUI.GetTensors(DA, out bool run, out Tensor x, out Tensor y))
            {
                msg = "Input tensor is null. ";
                return;
            }
            List<int> hidden = new List<int>();
            DA.GetDataList(3, hidden);

            // An explicit ANN replaces the network built from Hidden.
            GH_Pug ipann = new GH_Pug();
            if (DA.GetData(4, ref ipann) && ipann.Value is ANN ann)
            {
                // If checking the ANN against X fails, the message is raised at Error level and no
                // training runs.
                if (!agent.CreateAgent(ann, x, out msg))
                {
                    level = GH_RuntimeMessageLevel.Error;
                    return;
                }
            }
            else
            {
                // Only the flattened sample size and the hidden layer sizes are passed; this unit
                // has no labels.
                agent.CreateAgent(x.GetSize(), hidden);
            }

            if (run)
            {
                // Hyperparameters start at input 6 here, one earlier than in the Classification
                // unit.
                var x_train = SupervisedLearningClassification_GUI.GetTrainingData(DA, 6, x, agent.NeuralNetwork.ImplicitNetwork,
                    out int batch_size, out int epochs, out double validation_split);
                mae = agent.Train(x_train, y.Array, batch_size, epochs, (float)validation_split);

                string path = "";
                // Weights are saved only after training, and only when Path is set.
                if (DA.GetData(5, ref path))
                    agent.Save(path);
            }

            // A copy, so later training doesn't change the agent that downstream components hold.
            DA.SetData(0, new RegressionAgent(agent));
            DA.SetDataList(1, mae);
        }

    }
}
