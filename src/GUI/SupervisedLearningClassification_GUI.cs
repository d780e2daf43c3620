/*
 * Classification unit of the SL Agent switcher: it builds a ClassificationAgent from labels and
 * either hidden layer sizes or an explicit ANN. When run is true it trains the agent on X and Y,
 * optionally saves the weights, and outputs a copy of the agent with its accuracy history. The
 * agent and history are fields, so they persist between solutions; with run false the last history
 * is output again. Its static GetTensors and GetTrainingData are shared with the Regression unit,
 * which relies on the same positions for run, X, Y and the three hyperparameters.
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
    public class SupervisedLearningClassification_GUI : SubComponent
    {

        /// <summary>
        /// One agent per unit instance, set up again by CreateAgent on every solution before any
        /// training.
        /// </summary>
        ClassificationAgent agent = new ClassificationAgent();
        /// <summary>
        /// Holds the accuracy values from the last training; empty until run has been true once.
        /// </summary>
        List<double> acc = new List<double>();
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


            unit.Icon = Resources.SL_Classification;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }

        protected void Setup(EvaluationUnit unit)
        {

            // Inputs are indexed in registration order: run 0, X 1, Y 2, Labels 3, Hidden 4, ANN
            // 5, Path 6, Batch Size 7, Epochs 8, Validation split 9. SolveInstance reads them by
            // these numbers.
            unit.RegisterInputParam(new Param_Boolean(), "run", "run", "run", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input training data tensors.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "Y", "Y", "Tensor with labels of training data.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_String(), "Labels", "L", "Define labels.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Hidden", "H", "Size of hidden layers", GH_ParamAccess.list);

            unit.Inputs[4].Parameter.Optional = true;



            unit.RegisterOutputParam(new Param_Pug(), "Agent", "Agent", "Agent with trained Neural Network.");
            unit.RegisterOutputParam(new Param_Number(), "Accuracy", "Acc", "Accuracy history throughout training process.");

            // Registering outputs in between doesn't shift the input numbers, so ANN is input 5.
            unit.RegisterInputParam(new Param_Pug(), "ANN", "ANN", "Explicitly defined Neural Network.", GH_ParamAccess.item);


            unit.Inputs[5].Parameter.Optional = true;

            GH_ExtendableMenu menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Explicit ANN";
            List<int> menuIndexes = new List<int>();
            menuIndexes.Add(5);

            menu.Expand();
            unit.AddMenu(menu);
            foreach (int i in menuIndexes)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }

            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to save neural network weights", GH_ParamAccess.item);

            unit.Inputs[6].Parameter.Optional = true;

            GH_ExtendableMenu menux = new GH_ExtendableMenu(0, "Extendable Menu");
            menux.Name = "Save";
            menux.Expand();
            unit.AddMenu(menux);
            foreach (int i in new int[] { 6 })
            {
                menux.RegisterInputPlug(unit.Inputs[i]);
            }


            // These defaults match the fallback values GetTrainingData starts from.
            unit.RegisterInputParam(new Param_Integer(), "Batch Size", "Batch", "Batch size.", GH_ParamAccess.item, new GH_Integer(10));
            unit.RegisterInputParam(new Param_Integer(), "Epochs", "Epochs", "Epochs in training process.", GH_ParamAccess.item, new GH_Integer(2));
            unit.RegisterInputParam(new Param_Number(), "Validation split", "Val", "Way to predict the fit of a model to a hypothetical testing set when an explicit testing set is not available.", GH_ParamAccess.item, new GH_Number(0.2));


            unit.Inputs[7].Parameter.Optional = true;
            unit.Inputs[8].Parameter.Optional = true;
            unit.Inputs[9].Parameter.Optional = true;

            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(1, "Extendable Menu");
            menu2.Name = "Hyperparameters";
            menu2.Collapse();
            unit.AddMenu(menu2);
            foreach (int i in new int[] { 7, 8, 9 })
            {
                menu2.RegisterInputPlug(unit.Inputs[i]);
            }



        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            // A missing X or Y stops the solution with a warning before any agent is built.
            if (!GetTensors(DA, out bool run, out Tensor x, out Tensor y))
            {
                msg = "Input tensor is null. ";
                return;
            }
            List<string> labels = new List<string>();
            DA.GetDataList(3, labels);
            List<int> hidden = new List<int>();
            DA.GetDataList(4, hidden);

            // An explicit ANN replaces the network built from Hidden.
            GH_Pug ipann = new GH_Pug();
            // Only a value that really is an ANN takes this branch; anything else falls back to
            // Hidden.
            if (DA.GetData(5, ref ipann) && ipann.Value is ANN ann)
            {
                // If checking the ANN against the labels and X fails, its message is returned at
                // Error level and nothing is trained.
                if (!agent.CreateAgent(ann, labels, x, out msg))
                {
                    level = GH_RuntimeMessageLevel.Error;
                    return;
                }
            }
            else
            {
                // Builds a network whose input size is x.GetSize(), the flattened value count of
                // one sample.
                agent.CreateAgent(x.GetSize(), labels, hidden);
            }

            if (run)
            {
                // The hyperparameters start at input 7.
                var x_train = GetTrainingData(DA, 7, x, agent.NeuralNetwork.ImplicitNetwork, out int batch_size, out int epochs, out double validation_split);
                acc = agent.Train(x_train, y.Array, batch_size, epochs, (float)validation_split);

                string path = "";
                // Weights are saved only after a training run, and only when Path is set.
                if (DA.GetData(6, ref path))
                    agent.Save(path);
            }

            // A copy, so later training doesn't change the agent that downstream components hold.
            DA.SetData(0, new ClassificationAgent(agent));
            DA.SetDataList(1, acc);
        }

        /// <summary>
        /// Reads run and the X and Y tensors at inputs 0 to 2; false when a tensor is missing.
        /// </summary>
        internal static bool GetTensors(IGH_DataAccess DA, out bool run, out Tensor x, out Tensor y)
        {
            // A missing run input counts as false, so the agent is built but not trained.
            run = false;
            DA.GetData(0, ref run);
            GH_Pug ipx = new GH_Pug();
            GH_Pug ipy = new GH_Pug();
            DA.GetData(1, ref ipx);
            DA.GetData(2, ref ipy);
            x = ipx.Value as Tensor;
            y = ipy.Value as Tensor;
            return x != null && y != null;
        }

        /// <summary>
        /// Reads batch size, epochs and validation split from input i on, and returns X's array,
        /// each sample flattened to GetSize() values for an implicit network, as Predict does.
        /// </summary>
        internal static Tensorflow.NumPy.NDArray GetTrainingData(IGH_DataAccess DA, int i, Tensor x, bool implicit_network,
            out int batch_size, out int epochs, out double validation_split)
        {
            batch_size = 10;
            DA.GetData(i, ref batch_size);
            epochs = 2;
            DA.GetData(i + 1, ref epochs);
            validation_split = 0.2;
            DA.GetData(i + 2, ref validation_split);
            // Example: an X with BatchDim 100 and GetSize() 784 gives a (100, 784) array for an
            // implicit network; otherwise the array keeps its own shape.
            return implicit_network ? x.Array.reshape((x.BatchDim, x.GetSize())) : x.Array;
        }

    }
}
