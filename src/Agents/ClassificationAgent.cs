/*
 * Wraps an ANN as a softmax classifier that is compiled with sparse categorical cross-entropy and
 * an accuracy metric. The network is built in one of two ways. It is either generated from an
 * input size, a list of hidden unit counts and the labels (dense ReLU layers, then a softmax
 * layer), or taken as a caller-built ANN that CheckANN validates first. Both CreateAgent overloads
 * skip rebuilding when the current model already matches, and then only replace Labels. Train,
 * Predict, Save and Load all act on NeuralNetwork.Model, so one of the CreateAgent overloads, the
 * copy constructor or ResetModel must have built it first.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using Tensorflow.Keras.Engine;
using Tensorflow.NumPy;
using System.IO;
using Tensorflow.Keras;
using Tensorflow;
using Tensor = Pug.Neural_Networks.Tensor;
using Layer = Pug.Neural_Networks.Layer;
using InputLayer = Pug.Neural_Networks.InputLayer;

using static Tensorflow.Binding;
using static Tensorflow.KerasApi;


namespace Pug.Agents
{
    public class ClassificationAgent : Agent
    {
        /// <summary>
        /// ImplicitNetwork on this ANN tells generated networks (from the size-based CreateAgent)
        /// apart from caller-supplied ones, and Predict, get_layers_units and the copy constructor
        /// branch on it.
        /// </summary>
        public ANN NeuralNetwork { get; set; }

        /// <summary>
        /// InputSize and OutputSize are written only by the size-based CreateAgent, where
        /// OutputSize becomes labels.Count; the ANN overload leaves them as they were.
        /// </summary>
        public int InputSize { get; set; } 
        public int OutputSize { get; set; }

        /// <summary>
        /// Null after the ANN-based CreateAgent, which marks the agent as holding a caller-built
        /// network.
        /// </summary>
        public List<int> HiddenUnits { get; set; }

        /// <summary>
        /// Output unit k of the softmax layer stands for Labels[k], because the output layer size
        /// is set from, or checked against, labels.Count.
        /// </summary>
        public List<string> Labels { get; set; }

        #region Constructor
        public ClassificationAgent() : base() 
        {
            // Runs for every agent, copies included, because the copy constructor chains to this
            // one.
            GHWriter.Activate = true;
        }

        /// <summary>
        /// Labels and HiddenUnits are list references shared with the source agent. The network is
        /// rebuilt and only then gets the source weights.
        /// </summary>
        public ClassificationAgent(ClassificationAgent other) : this()
        {
            // Copy properties
            Labels = other.Labels;
            InputSize = other.InputSize;
            OutputSize = other.OutputSize;
            HiddenUnits = other.HiddenUnits;
            NeuralNetwork = new ANN(other.NeuralNetwork);
            if (NeuralNetwork.ImplicitNetwork)
            {
                // Silent rebuild for generated networks. CreateAgent may replace NeuralNetwork
                // with a fresh ANN, which is why the name is restored afterwards.
                CreateAgent(InputSize, Labels, HiddenUnits, "Classification_Model", true);
                // The rebuild would otherwise leave the default name with the units suffix, for
                // example Classification_Model_3_16_8_4.
                NeuralNetwork.Name = other.NeuralNetwork.Name;
            }
            else
            {
                // Set before ResetModel, which builds and compiles the model under
                // NeuralNetwork.Name from the copied layers.
                NeuralNetwork.Name = other.NeuralNetwork.Name;
                ResetModel();
            }

            // Must follow model creation so the copied values overwrite the freshly built
            // variables.
            NeuralNetwork.CopyWeights(other.NeuralNetwork);

            // Copy networks into Ghoppper flatline tree to control the tf variables initialization
            // Get neural networks
            IModel[] nns = GetNeuralNetworks();
            // Each model gets one branch per layer at path {model index, layer index}, and the
            // layer name goes into layer_names.
            List<string> paths = new List<string>();
            GH_Structure<GH_String> layer_names = new GH_Structure<GH_String>();
            GH_Structure<GH_Number> kernels = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> biases = new GH_Structure<GH_Number>();
            for (int i = 0; i < nns.Length; i++)
            {
                paths.Add(nns[i].Name);
                for (int j = 0; j < nns[i].Layers.Count; j++)
                {
                    GH_Path path = new GH_Path(i, j);
                    layer_names.EnsurePath(path);
                    kernels.EnsurePath(path);
                    biases.EnsurePath(path);
                    layer_names.Append(new GH_String(nns[i].Layers[j].Name));

                    // Only layers with exactly two trainable variables are read, and they are
                    // taken as kernel then bias, each flattened to floats. Other layers, such as
                    // the input layer, keep empty kernel and bias branches.
                    if (nns[i].Layers[j].TrainableVariables.Count == 2)
                    {
                        kernels.AppendRange(((Tensorflow.Tensor)nns[i].Layers[j].TrainableVariables[0].numpy()).ToArray<float>().Select(x => new GH_Number(x)));
                        biases.AppendRange(((Tensorflow.Tensor)nns[i].Layers[j].TrainableVariables[1].numpy()).ToArray<float>().Select(x => new GH_Number(x)));
                    }
                        
                }
            }

            // Get target neual networks
            IModel[] target_nns = other.GetNeuralNetworks();
            List<string> target_nn_paths = new List<string>();
            GH_Structure<GH_String> target_layer_names = new GH_Structure<GH_String>();
            GH_Structure<GH_Number> target_kernels = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> target_biases = new GH_Structure<GH_Number>();
            // Walks this agent's model and layer counts but reads the kernel and bias values from
            // the other agent's networks at the same indexes. This assumes the two agents have
            // identical layer structure.
            for (int i = 0; i < nns.Length; i++)
            {
                paths.Add(nns[i].Name);
                for (int j = 0; j < nns[i].Layers.Count; j++)
                {
                    GH_Path path = new GH_Path(i, j);
                    target_layer_names.EnsurePath(path);
                    target_kernels.EnsurePath(path);
                    target_biases.EnsurePath(path);
                    target_layer_names.Append(new GH_String(nns[i].Layers[j].Name));

                    if (nns[i].Layers[j].TrainableVariables.Count == 2)
                    {
                        target_kernels.AppendRange(((Tensorflow.Tensor)target_nns[i].Layers[j].TrainableVariables[0].numpy()).ToArray<float>().Select(x => new GH_Number(x)));
                        target_biases.AppendRange(((Tensorflow.Tensor)target_nns[i].Layers[j].TrainableVariables[1].numpy()).ToArray<float>().Select(x => new GH_Number(x)));
                    }

                }
            }
        }
        #endregion

        #region Methods

        #region create methods
        /// <summary>
        /// Builds layers in order: an input layer of input_size, then one ReLU dense layer per
        /// entry of hidden_units, then a softmax dense layer with one unit per label.
        /// </summary>
        public void CreateAgent(int input_size, List<string> labels, List<int> hidden_units, 
            string name = "Classification_Model", bool silent = false)
        {
            // Rebuilding is skipped only when a generated model already exists with the same input
            // size, label count and hidden units. In that case only Labels changes and the weights
            // are kept.
            if(NeuralNetwork != null && NeuralNetwork.Model != null && InputSize == input_size 
                && OutputSize == labels.Count && HiddenUnits != null && NeuralNetwork.ImplicitNetwork  
                && Enumerable.SequenceEqual(HiddenUnits, hidden_units))
            {
                Labels = labels;
                return;
            }
            // Eager mode is switched on before any layers or model are created.
            tf.enable_eager_execution();

            InputSize = input_size;
            OutputSize = labels.Count;
            // A copy, so later edits to the caller's list do not change HiddenUnits; Labels is
            // kept by reference.
            HiddenUnits = new List<int>(hidden_units);
            Labels = labels;

            // Initialize NeuralNetwork
            NeuralNetwork = new ANN();
            NeuralNetwork.Name = name;
            NeuralNetwork.Layers = new List<Layer>();
            NeuralNetwork.Layers.Add(new InputLayer(new List<int> { input_size }));
            for(int i = 0; i < hidden_units.Count; i++)
            {
                // Layer i is always the previous layer because the input layer sits at index 0.
                // With hidden {16, 8} the layers are 0 input, 1 dense 16 fed by 0, 2 dense 8 fed
                // by 1, and 3 softmax.
                NeuralNetwork.Layers.Add(new DenseLayer(NeuralNetwork.Layers[i].ID, 
                    hidden_units[i], null, keras.activations.Relu, ActivationType.None));
            }

            // Layers[hidden_units.Count] is the last hidden layer, or the input layer when
            // hidden_units is empty, so the output layer always connects to the one before it.
            NeuralNetwork.Layers.Add(new DenseLayer(NeuralNetwork.Layers[hidden_units.Count].ID,
                    labels.Count, null, keras.activations.Softmax, ActivationType.Softmax));
            NeuralNetwork.input_layer_indexes = new List<int> { 0 };
            // Index of the softmax layer, for example 3 with two hidden layers.
            NeuralNetwork.output_layer_indexes = new List<int> { hidden_units.Count + 1 };

            NeuralNetwork.CreateModel(name);

            if(!silent)
                NeuralNetwork.Model.summary();

            // Compile Model
            NeuralNetwork.CompileModel(keras.losses.SparseCategoricalCrossentropy(),
                new string[] { "accuracy" });

            // With input 3, hidden {16, 8} and 4 labels the name becomes name_3_16_8_4.
            NeuralNetwork.Name = NeuralNetwork.Name + "_" + get_layers_units();
        }

        /// <summary>
        /// Returns false with msg set when CheckANN rejects the network. Otherwise the agent adopts
        /// ann, builds and compiles its model, and returns true.
        /// </summary>
        public bool CreateAgent(ANN ann, List<string> labels, Tensor input_tensor, 
            out string msg, bool silent = false)
        {
            msg = "";
            if(!CheckANN(ann, input_tensor, labels, out msg))
                return false;

            // Reuses the current model only if it is caller-built and has equal layers element by
            // element, the same optimizer type, the same learning rate and the same name.
            if (NeuralNetwork != null && NeuralNetwork.Model != null && !NeuralNetwork.ImplicitNetwork 
                && Enumerable.SequenceEqual(ann.Layers, NeuralNetwork.Layers)
                && NeuralNetwork.OptimizerType == ann.OptimizerType
                && NeuralNetwork.LearningRate == ann.LearningRate
                && NeuralNetwork.Name == ann.Name)
            {
                Labels = labels;
                return true;
            }

            tf.enable_eager_execution();

            Labels = labels;
            // The agent keeps the caller's ANN object itself, so later changes made through either
            // reference affect both.
            NeuralNetwork = ann;         
            HiddenUnits = null;
            // An empty name falls back to the default. Unlike the generated path, no units suffix
            // is appended.
            if (NeuralNetwork.Name == "")
                NeuralNetwork.Name = "Classification_Model";

            NeuralNetwork.CreateModel(NeuralNetwork.Name);

            if (!silent)
                NeuralNetwork.Model.summary();

            NeuralNetwork.CompileModel(keras.losses.SparseCategoricalCrossentropy(),
                new string[] { "accuracy" });

            return true;
        }

        /// <summary>
        /// Checks run in order and the first failure sets msg and returns false. They cover the
        /// output layer count, the type and activation and size of the last layer, the input layer
        /// count and type, and input tensor compatibility.
        /// </summary>
        public static bool CheckANN(ANN ann, Tensor input_tensor, List<string> labels, out string msg)
        {
            msg = "";

            // Check output layers
            if (ann.output_layer_indexes.Count != 1)
            {
                msg = "There can be jsut one output layer. ";
                return false;
            }

            // The output layer is taken as the last entry of Layers, not the layer at
            // output_layer_indexes[0].
            DenseLayer dense_layer = ann.Layers[ann.Layers.Count - 1] as DenseLayer;
            if(dense_layer == null)
            {
                msg = "The output layer must be a Dense layer. ";
                return false;
            }
            if (dense_layer.ActivationType != ActivationType.Softmax)
            {
                msg = "The last layer must have a softmax activation function. ";
                return false;
            }
            // For example, four labels require a last dense layer of Size 4.
            if(dense_layer.Size != labels.Count)
            {
                msg = "The last layer must have the same number of units as labels are. ";
                return false;
            }   

            // Input input layer
            if(ann.input_layer_indexes.Count != 1)
            {
                msg = "There can be just one input layer in a classification model. ";
                return false;
            }

            InputLayer input_layer = ann.Layers[ann.input_layer_indexes[0]] as InputLayer;
            if(input_layer == null)
            {
                msg = "The input layer must be an Input Layer. ";
                return false;
            }

            // Compares total element counts, so an input layer of shape {2, 3} accepts a tensor of
            // shape {6} here.
            if(input_tensor.GetSize() != input_layer.GetSize())
            {
                msg = "The input tensor is not compatible with the input shape. ";
                return false;
            }
            // Caller-built networks also need the exact same shape, so {6} against {2, 3} fails.
            // Generated networks pass on size alone because Predict flattens their input.
            if (!ann.ImplicitNetwork && !Enumerable.SequenceEqual(input_layer.Shape, input_tensor.Shape))
            {
                msg = "The input tensor is not compatible with the input shape. ";
                return false;
            }

            return true;
        }
        #endregion

        #region Train
        /// <summary>
        /// Rebuilds Model from the current Layers and Name and recompiles it with the same loss and
        /// metric as CreateAgent.
        /// </summary>
        public void ResetModel()
        {
            NeuralNetwork.CreateModel(NeuralNetwork.Name);
            NeuralNetwork.CompileModel(keras.losses.SparseCategoricalCrossentropy(),
                new string[] { "accuracy" });
        }

        /// <summary>
        /// Returns the list that the fit overload fills through its ref parameter. validation_split
        /// is the fraction of the samples held out for validation.
        /// </summary>
        public List<double> Train(NDArray x_train, NDArray y_train, int batch_size = 64,
           int epochs = 2, float validation_split = 0.2f)
        {
            // Flattens the labels to one dimension of length dims[0], for example shape (100, 1)
            // to (100). Sparse categorical cross-entropy expects one integer class index per
            // sample.
            NDArray y = y_train.reshape((int)((Tensorflow.Tensor)y_train).dims[0]);

            List<double> losses = new List<double>();
            NeuralNetwork.Model.fit(x_train, y, ref losses, batch_size: batch_size, epochs: epochs, verbose: 1, 
                validation_split: validation_split);

            return losses;
        }
        #endregion

        #region Predict
        /// <summary>
        /// Returns the first output of the model as an array of softmax rows, one per sample, with
        /// column k matching Labels[k].
        /// </summary>
        public NDArray Predict(Tensor input_tensor)
        {
          
            NDArray x = input_tensor.Array; 
            // Generated networks have a flat input layer, so each sample is flattened. For
            // example, a batch of 5 samples of shape {2, 3} becomes (5, 6).
            if (NeuralNetwork.ImplicitNetwork)
                x = x.reshape((input_tensor.BatchDim, input_tensor.GetSize()));

            Tensors tensors = NeuralNetwork.Model.Apply(x);
           
            return tensors[0].numpy();
        }
        #endregion

        #region Save & Load
        public override void Save(string path)
        {
            string file_path = "";

            
            // A path ending in .hd5 is used as the weight file itself.
            if(path.EndsWith(".hd5"))
            {
                file_path = path;
            }  
            else
            {
                // Any other path is a directory, made when missing, that gets the network name
                // plus .hd5.
                Directory.CreateDirectory(path);
                // For example, a directory dir and the name Classification_Model_3_16_8_4 give
                // dir\Classification_Model_3_16_8_4.hd5.
                file_path = path + "\\" + NeuralNetwork.Name + ".hd5";
            }

            // Only weights are written; the layer setup and the labels are not.
            NeuralNetwork.Model.save_weights(file_path);
        }

        public override void Load(string file_path)
        {
            // Expects a model already built with the same architecture as the one that saved the
            // weights.
            NeuralNetwork.Model.load_weights(file_path);
        }

        public override string ToString()
        {
            return "ANN->Task:Classification;Layers:" + NeuralNetwork.get_layers_description();
        }
        #endregion

        #region utils

        /// <summary>
        /// Input size, hidden sizes and output size joined by underscores. For example, 3, {16, 8}
        /// and 4 give 3_16_8_4.
        /// </summary>
        public string get_layers_units()
        {
            // Caller-built networks get an empty string, so no suffix is added for them.
            if (NeuralNetwork == null || !NeuralNetwork.ImplicitNetwork)
                return "";

            string name = InputSize.ToString()+"_";
            for (int i = 0; i < HiddenUnits.Count; i++)
                name += HiddenUnits[i].ToString() + "_";
            name += OutputSize.ToString();

            return name;
        }

        public override IModel[] GetNeuralNetworks()
        {
            // A classification agent holds a single Keras model.
            return new IModel[] { NeuralNetwork.Model };
        }
        #endregion

        #endregion
    }
}
