/*
 * Wraps a neural network as a single-output regression model that is always compiled with mean
 * squared error loss and a mean absolute error metric. The model is built in one of two ways:
 * implicitly, from an input size and a list of hidden widths, as a chain of ReLU dense layers
 * ending in one unit, or explicitly, from a supplied ANN that CheckANN validates first. Both
 * builders skip the rebuild when a matching model already exists. Train, Predict, Save and Load
 * all work on NeuralNetwork.Model, so one of the builders or the copy constructor must run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pug.Neural_Networks;
using Pug.Utilities;
using Tensorflow;
using Tensorflow.NumPy;
using Tensorflow.Keras;
using Tensorflow.Keras.Engine;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;
using Tensor = Pug.Neural_Networks.Tensor;
using Layer = Pug.Neural_Networks.Layer;

namespace Pug.Agents
{
    public class RegressionAgent : Agent
    {
        public ANN NeuralNetwork { get; set; }

        public int InputSize { get; set; }

        public int OutputSize { get; set; }

        public List<int> HiddenUnits { get; set; }



        public RegressionAgent()
        {
            GHWriter.Activate = true;
        }

        public RegressionAgent(RegressionAgent other) : this()
        {
            InputSize = other.InputSize;
            OutputSize = other.OutputSize;
            HiddenUnits = other.HiddenUnits;
            // The copied network's Model may already satisfy the guard in CreateAgent, in which
            // case that call keeps it; otherwise CreateAgent builds a fresh network.
            NeuralNetwork = new ANN(other.NeuralNetwork);
            if (NeuralNetwork.ImplicitNetwork)
            {
                CreateAgent(InputSize, HiddenUnits, "Classification_Model", true);
                // CreateAgent appends the layer-units suffix to the name, so the source's name is
                // put back.
                NeuralNetwork.Name = other.NeuralNetwork.Name;
            }
            NeuralNetwork.Name = other.NeuralNetwork.Name;
            // ResetModel rebuilds the Keras model, so the weights are copied only after it, or
            // they would be replaced.
            ResetModel();
            NeuralNetwork.CopyWeights(other.NeuralNetwork);

        }

        //Functions
        //--------------------------------------------

        #region Implicit Agent
        public void CreateAgent(int input_size, List<int> hidden_units, string name = "Classification_Model", bool silent = false )
        {
            // An implicit model with the same input size and the same hidden widths is kept as is,
            // and the name is not compared. For example, an agent built with 4 and [16, 8] returns
            // here when called again with 4 and [16, 8].
            if(NeuralNetwork!=null && NeuralNetwork.Model != null && InputSize == input_size && OutputSize == 1 &&
                HiddenUnits!=null && NeuralNetwork.ImplicitNetwork &&
                HiddenUnits.SequenceEqual(hidden_units))
            {
                return;
            }

            tf.enable_eager_execution();
            InputSize = input_size;
            OutputSize = 1;
            // The list is copied, so later changes to the caller's list do not alter HiddenUnits.
            HiddenUnits = new List<int>(hidden_units);
            NeuralNetwork = new ANN();
            NeuralNetwork.Name = name;
            NeuralNetwork.Layers = new List<Layer>();
            //Input layer
            NeuralNetwork.Layers.Add(new InputLayer(new List<int> { input_size }));
            //Hidden layers

            for (int i = 0; i < hidden_units.Count; i++)
            {
                // Layers[i] is the layer added just before this one, because the input layer sits
                // at index 0. For [16, 8], layer 1 (16 units) reads from layer 0, and layer 2 (8
                // units) reads from layer 1.
                NeuralNetwork.Layers.Add(new DenseLayer(NeuralNetwork.Layers[i].ID, hidden_units[i], upstream_layyers: null, activation: keras.activations.Relu));
            }

            //Output layer
            NeuralNetwork.Layers.Add(new DenseLayer(NeuralNetwork.Layers[hidden_units.Count].ID, size: 1));


            //Layer Connections
            NeuralNetwork.input_layer_indexes = new List<int> { 0 };
            // The output layer follows the input layer and every hidden layer, so for [16, 8] its
            // index is 3.
            NeuralNetwork.output_layer_indexes = new List<int> { hidden_units.Count + 1 };

            NeuralNetwork.CreateModel(name);
            if(!silent)
            {
                NeuralNetwork.Model.summary();
            }

            var loss = keras.losses.MeanSquaredError();
            NeuralNetwork.CompileModel(loss, new[] { "mae" });
            // The name gets a suffix such as "_4_16_8_1".
            NeuralNetwork.Name = NeuralNetwork.Name + "_" + get_layers_units();
        }
        #endregion

        #region Explicit agent
        /// <summary>
        /// Returns false with CheckANN's message when the network is invalid. Returns true without
        /// rebuilding when an explicit model with equal layers, optimizer, learning rate and name
        /// already exists. InputSize, OutputSize and HiddenUnits are not set on this path.
        /// </summary>
        public bool CreateAgent(ANN ann, Tensor input_tensor, out string msg, bool silent = false )
        {
            msg = "";
            if(!CheckANN(ann, input_tensor, out msg))
            {
                return false;
            }

            if(NeuralNetwork!=null && NeuralNetwork.Model!=null && 
                !NeuralNetwork.ImplicitNetwork &&
                ann.Layers.SequenceEqual(NeuralNetwork.Layers) &&
                NeuralNetwork.OptimizerType == ann.OptimizerType && 
                NeuralNetwork.LearningRate == ann.LearningRate && 
                NeuralNetwork.Name == ann.Name)
            {
                return true;
            }
            tf.enable_eager_execution();
            // The supplied ANN object itself becomes the agent's network, so later changes made
            // through the caller's reference reach this agent.
            NeuralNetwork = ann;
            if(NeuralNetwork.Name == "")
            {
                NeuralNetwork.Name = "Regression_Model";
            }
            NeuralNetwork.CreateModel(NeuralNetwork.Name);
            if(!silent)
            {
                NeuralNetwork.Model.summary();
            }
            
            var loss = keras.losses.MeanSquaredError();
            NeuralNetwork.CompileModel(loss, new[] { "mae" });
            return true;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. The output layer is taken as the
        /// last entry of Layers, not from output_layer_indexes. Inputs are compared by total size,
        /// and explicit networks must also match the shape exactly. For example, an input layer
        /// with shape [6] and a tensor with shape [2, 3] pass the size check, so an implicit
        /// network accepts them but an explicit one is rejected.
        /// </summary>
        public static bool CheckANN(ANN ann, Tensor input_tensor, out string msg)
        {
            msg = "";
            //Output layers
            if(ann.output_layer_indexes.Count != 1)
            {
                msg = "There can be jsut one output layer. ";
                return false;
            }
            DenseLayer output_dense_layer = ann.Layers[ann.Layers.Count-1] as DenseLayer;
            if(output_dense_layer == null)
            {
                msg = "The output layer must be a Dense layer. ";
                return false;
            }

            if (output_dense_layer.Size != 1)
            {
                msg = "The last layer must have just one unit. ";
                return false;
            }

            //Input layer
            if(ann.input_layer_indexes.Count != 1)
            {
                msg = "There can be just one input layer in a regression model. ";
                return false;
            }

            InputLayer input_layer = ann.Layers[ann.input_layer_indexes[0]] as InputLayer;
            if (input_layer == null)
            {
                msg = "The input layer must be an Input Layer. ";
                return false;
            }
            if (input_tensor.GetSize() != input_layer.GetSize())
            {
                msg = "The input tensor is not compatible with the input shape. ";
                return false;
            }


            if(!ann.ImplicitNetwork)
            {
                if(!input_layer.Shape.SequenceEqual(input_tensor.Shape))
                {
                    msg = "The input tensor is not compatible with the input shape. ";
                    return false;
                }
            }


            return true;

        }
        #endregion

        /// <summary>
        /// Builds and compiles a new model under the current name with the same loss and metric as
        /// both CreateAgent overloads.
        /// </summary>
        public void ResetModel()
        {

            NeuralNetwork.CreateModel(NeuralNetwork.Name);
            var loss = keras.losses.MeanSquaredError();
            NeuralNetwork.CompileModel(loss, new[] { "mae" });
        }

        public List<double> Train(NDArray x_train, NDArray y_train, int batch_size = 64, int epochs = 2, float validation_split = 0.2f)
        {

            // The targets become a column to match the single output unit, so 100 targets of shape
            // (100) become shape (100, 1).
            NDArray y = y_train.reshape(((int)y_train.dims[0], 1));

            List<double> loss = new List<double>();

            // fit fills the loss list, which is passed by reference. With the default validation
            // split of 0.2, a fifth of the samples are held back for validation.
            NeuralNetwork.Model.fit(x_train, y, ref loss, batch_size: batch_size, epochs: epochs,1, null, validation_split);

            return loss;
        }

        public NDArray Predict(Tensor input_tensor)
        {
            NDArray input = input_tensor.Array;
            if (NeuralNetwork.ImplicitNetwork)
            {
                // Only implicit networks flatten each sample into a row. For example, 32 samples
                // of size 6 become shape (32, 6). Explicit networks receive the array unchanged.
                input = input.reshape((input_tensor.BatchDim, input_tensor.GetSize()));
            }

            Tensors output = NeuralNetwork.Model.Apply(input);
            // Only the first output tensor is returned, which fits the single output layer that
            // CheckANN requires.
            return output[0].numpy();

        }
        //File Management
        public override void Save(string path)
        {
            string model_path = "";
            if(path.EndsWith(".hd5"))
            {
                model_path = path;
            }
            else
            {
                // Any other path is a directory, made when missing.
                System.IO.Directory.CreateDirectory(path);
                // Example: the path "out" with the name "Classification_Model_4_16_8_1" writes to
                // "out\Classification_Model_4_16_8_1.hd5".
                model_path = path + @"\" + NeuralNetwork.Name + ".hd5";
            }
            // Only the weights are stored, so Load needs a model built with the same layer layout.
            NeuralNetwork.Model.save_weights(model_path);

        }

        public override void Load(string file_path)
        {
            NeuralNetwork.Model.load_weights(file_path);
        }

        //Presentation
        //--------------------------------------------
        public override string ToString()
        {
            return "ANN->Task:Regression;" + "Layers:"+NeuralNetwork.get_layers_description();
        }

        public string get_layers_units()
        {
            // Explicit networks have no InputSize or HiddenUnits set, so they get an empty suffix.
            if(NeuralNetwork==null || !NeuralNetwork.ImplicitNetwork)
            {
                return "";
            }

            // For InputSize 3 and no hidden layers, the result is "3_1".
            string text = InputSize.ToString() + "_";
            for(int i = 0; i < HiddenUnits.Count; i++)
            {
                text = text + HiddenUnits[i].ToString() + "_";
            }
            text += OutputSize.ToString();

            return text;

        }

        //Hidden functions
        //--------------------------------------------
        public override IModel[] GetNeuralNetworks()
        {
            return new IModel[] { NeuralNetwork.Model };
        }



    }
}
