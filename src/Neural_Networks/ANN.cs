/*
 * Wraps a Keras functional model, built with TensorFlow.NET, around a list of layer descriptions.
 * CreateModel turns the layers into tensors in list order, picks the input and output tensors by
 * the stored index lists, and builds Model. CompileModel must come after that step, and it uses
 * whichever optimizer the constructor or GetOptimizer set last. CopyWeights moves weights between
 * two instances through a temporary file placed next to the plugin assembly.
 */
using System;
using System.Collections.Generic;
using Tensorflow;
using Tensorflow.Keras.Engine;
using Tensorflow.Keras.Losses;
using Tensorflow.Keras.Optimizers;
using static Tensorflow.KerasApi;
using System.IO;
using Pug.Utilities;

namespace Pug.Neural_Networks
{
    public class ANN : IGrassPug
    {
        public IModel Model { get; set; }
        public string Name { get; set; }
        public List<Layer> Layers { get; set; }
        /// <summary>
        /// Positions in Layers, and so in the tensor list that CreateModel builds, whose tensors
        /// become the model inputs.
        /// </summary>
        public List<int> input_layer_indexes;
        public List<int> output_layer_indexes;
        public IOptimizer Optimizer { get; set; }
        public OptimizerType OptimizerType { get; set; }
        public double LearningRate { get; set; }
        public bool ImplicitNetwork { get; set; }

        /// <summary>
        /// Starts with Adam at learning rate 0.001, the same optimizer GetOptimizer builds for Adam
        /// with a nonzero rate. Layers and both index lists stay null here, so they must be set
        /// before CreateModel runs.
        /// </summary>
        public ANN()
        {
            GHWriter.Activate = true;

            Name = "";
            
            OptimizerType = OptimizerType.Adam;
            LearningRate = 0.001;
            Optimizer = keras.optimizers.Adam((float)LearningRate, 0.9f, 0.999f, 1e-7f, false, "Adam");

            ImplicitNetwork = true;
        }

        /// <summary>
        /// Uses the first layer as the only input and the last layer as the only output. For
        /// example, five layers give inputs {0} and outputs {4}, and an empty list gives an output
        /// index of -1.
        /// </summary>
        public ANN(List<Layer> layers) : this ()
        {
            Layers = layers;
            input_layer_indexes = new List<int> { 0 };
            output_layer_indexes = new List<int> { layers.Count - 1 };
            ImplicitNetwork = false;
        }

        /// <summary>
        /// The layer list, index lists and optimizer object are shared with other, not copied. This
        /// constructor does not chain to the default one, so Model stays null until CreateModel
        /// runs.
        /// </summary>
        public ANN(ANN other)
        {
            Name = other.Name;
            Layers = other.Layers;
            input_layer_indexes = other.input_layer_indexes;
            output_layer_indexes = other.output_layer_indexes;
            Optimizer = other.Optimizer;
            OptimizerType = other.OptimizerType;
            LearningRate = other.LearningRate;
            ImplicitNetwork = other.ImplicitNetwork;
        }

        public void CopyWeights( ANN other )
        {
            var proj_id = new PugRH8Info().Id;
            var pug_dir = Path.GetDirectoryName(Grasshopper.Instances.ComponentServer.FindAssembly(proj_id).Location);

            // The path depends only on the assembly directory, so every call writes to and reads
            // from the same file.
            string path = pug_dir + "\\temp_weights" + ".hd5";

            if (other.Model != null)
            {
                try
                {
                    // The weights of other are saved first and then loaded into this model, so
                    // Model must already be built with a matching structure.
                    other.Model.save_weights(path);
                    Model.load_weights(path);
                }
                catch(Exception e)
                {
                    throw e;
                }
            }
            
        }

        /// <summary>
        /// Gives each layer type a counter that starts at 1. CreateModel passes this one dictionary
        /// by reference into every ToKeras call, where the layer name is built.
        /// </summary>
        public static Dictionary<string, int> initialize_indexes()
        {
            return new Dictionary<string, int>
            {
                { InputLayer.LayerName, 1 },
                { DenseLayer.LayerName, 1 },
                { MaxPooling2DLayer.LayerName, 1 },
                { Conv2DLayer.LayerName, 1 },
                { FlattenLayer.LayerName, 1 },
                { DropuotLayer.LayerName, 1 }, 
                { LeakyReLULayer.LayerName, 1 },
                { Conv2DTransposeLayer.LayerName, 1 },
                { ReshapeLayer.LayerName, 1 },
                { BatchNormalizationLayer.LayerName, 1},
                { UpSampling2DLayer.LayerName, 1}
            };
        }

        public void CreateModel(string name)
        {
            Dictionary<string, int> layer_indexes = initialize_indexes();

            
            // Tensors are appended in layer order, so tensors[i] belongs to Layers[i]. A layer can
            // only use a parent that sits earlier in the list, because the parent's tensor must
            // already exist.
            List<Tensorflow.Tensor> tensors = new List<Tensorflow.Tensor>();

            foreach (var layer in Layers)
            {
                tensors.Add(layer.ToKeras(tensors,Layers, ref layer_indexes ));
            }

            List<Tensorflow.Tensor> inputs = new List<Tensorflow.Tensor>();
            foreach (var input_layer_id in input_layer_indexes)
            {
                inputs.Add(tensors[input_layer_id]);
            }

            List<Tensorflow.Tensor> outputs = new List<Tensorflow.Tensor>();
            foreach (var output_layer_id in output_layer_indexes)
            {
                outputs.Add(tensors[output_layer_id]);
            }
            
            // Each entry in the index lists must be a valid position in Layers, or the lookups
            // above throw.
            Model = keras.Model(inputs, outputs, name: name);
        }

        /// <summary>
        /// Needs Model from CreateModel first.
        /// </summary>
        public void CompileModel(Tensorflow.Keras.Losses.ILossFunc loss, string [] metrics)
        {
            Model.compile(optimizer: Optimizer, loss: loss, metrics: metrics);
        }

        public override string ToString()
        {
            return "ANN->Layers:" + get_layers_description();
        }

        /// <summary>
        /// Returns an empty string when there is no model. Otherwise it joins name:size pairs,
        /// where size is dimension 1 of each layer's first inbound output; for example, a dense
        /// layer with 64 units adds its name followed by :64.
        /// </summary>
        public string get_layers_description()
        {
            if (Model is null)
                return "";

            string res = "";

            for (int i = 0; i < Model.Layers.Count; i++)
            {

                string layer_name = Model.Layers[i].Name;
                string dimensions = Model.Layers[i].InboundNodes[0].Outputs.shape.dims[1].ToString();

                res += layer_name + ":" + dimensions + ",";
            }

            // Removes the trailing comma left by the loop.
            res = res.Substring(0, res.Length - 1);

            return res;
        }

        /// <summary>
        /// A rate of 0 picks the library defaults for Adam and RMSprop and 0.001 for SGD, while
        /// LearningRate still records 0. An unlisted type sets only Optimizer, to null, and leaves
        /// OptimizerType and LearningRate unchanged.
        /// </summary>
        public void GetOptimizer(OptimizerType optimizer_type , double learning_rate)
        {

            switch (optimizer_type)
            {
                case OptimizerType.Adam:
                     
                    OptimizerType = OptimizerType.Adam;
                    LearningRate = learning_rate;

                    if(learning_rate == 0)
                        Optimizer = keras.optimizers.Adam();
                    else
                        Optimizer = keras.optimizers.Adam((float)learning_rate, 0.9f, 0.999f, 1e-7f, false, "Adam");
                    break;

                case OptimizerType.SGD:

                    OptimizerType = OptimizerType.SGD;
                    LearningRate= learning_rate;

                    if (learning_rate == 0)
                        Optimizer = keras.optimizers.SGD(0.001f);
                    else
                        Optimizer = keras.optimizers.SGD((float)learning_rate);
                    break;

                case OptimizerType.RMSprop:

                    OptimizerType = OptimizerType.RMSprop;
                    LearningRate= learning_rate;
                    
                    if (learning_rate == 0)
                        Optimizer = keras.optimizers.RMSprop();
                    else
                        Optimizer = keras.optimizers.RMSprop((float)learning_rate);
                    break;

                default:
                    Optimizer = null;
                    break;
            }

            
        }


    }
}
