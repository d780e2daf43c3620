/*
 * Describes each supported Keras layer as a plain object that holds its settings and the Guid of
 * the layer that feeds it, and converts itself to a TensorFlow.NET tensor when asked. Each ToKeras
 * call finds its parent's position by Guid in the shared layer list, builds a new Keras layer, and
 * applies it to the tensor at that position, so the parent must already be converted. The input
 * layer has no parent and creates the entry point of the graph. Every layer name comes from
 * GenerateName, which receives the per-type counters by reference. The static LayerName strings
 * are the keys of those counters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tensorflow.Keras.Layers;
using Tensorflow;
using Tensorflow.Keras;
using Pug.Properties;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;

namespace Pug.Neural_Networks
{
    // Layer ===================================================================================
    public class BatchNormalizationLayer : Layer
    {
        /// <summary>
        /// Set once in the constructor and exposed as ID. Child layers store this value as their
        /// Parent.
        /// </summary>
        private Guid id;
        /// <summary>
        /// Key into the counter dictionary from ANN.initialize_indexes, and also the value that
        /// Name returns.
        /// </summary>
        public static string LayerName { get { return "Batch Normalization"; } }

        public override string Name { get { return LayerName; } }
        public float Momentum { get; set; }
        /// <summary>
        /// Guid of the layer whose output feeds this one. It must match the ID of a layer that
        /// comes earlier in the list given to ToKeras.
        /// </summary>
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        public BatchNormalizationLayer(Guid parent, double momentum, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            // Keras takes momentum as float, so the double is narrowed.
            Momentum = (float)momentum;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            // FindIndex returns -1 when no layer has the Parent Guid, and the tensor lookup below
            // then throws. The index also finds the parent's tensor, because CreateModel adds
            // tensors in layer order.
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // Axis -1 normalizes over the last dimension, which is the channel axis of an image
            // tensor in the default channels-last layout.
            var normalization = keras.layers.BatchNormalization(axis: -1, momentum: Momentum, name: GenerateName(ref layer_indexes)).Apply(tensors[parent_index]);
            return normalization;
        }

        public override string ToString()
        {
            return "Batch Normalization Layer";
        }
    }

    // Layer ===================================================================================
    public class Conv2DLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return ("Conv2D"); } }

        public override string Name { get { return LayerName; } }
        public int Filters { get; set; }
        public Activation Activation { get; set; }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }
        public IInitializer KernelInitializer { get; set; }
        public IInitializer BiasInitializer { get; set; }

        /// <summary>
        /// Sizes per axis, for example {3,3}. A null list is passed to Keras as a null array.
        /// </summary>
        public List<int> KernelSize { get; set; }
        public List<int> Strides { get; set; }
        /// <summary>
        /// Keras padding keyword, such as the strings GetPadding returns.
        /// </summary>
        public string Padding { get; set; }

        /// <summary>
        /// ActivationType is stored next to Activation, but ToKeras passes only the Activation
        /// object to Keras.
        /// </summary>
        public Conv2DLayer(Guid parent, int filters, List<int> kernel_size = null,
            List<int> strides = null, string padding = "valid", List<Layer> upstream_layyers = null,
            Activation activation = null, ActivationType activationtype = ActivationType.None, IInitializer kernel_initializer = null, IInitializer bias_initializer = null)
        {
            Parent = parent;
            Filters = filters;
            KernelSize = kernel_size;
            Strides = strides;
            Padding = padding;
            UpstreamLayers = upstream_layyers;
            Activation = activation;
            ActivationType = activationtype;
            KernelInitializer = kernel_initializer;
            BiasInitializer = bias_initializer;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors,List<Layer>layers, ref Dictionary<string, int>layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);

            
            
            // Example: a 28x28x1 input with 32 filters, kernel {3,3}, stride {1,1} and valid
            // padding gives 26x26x32, because valid padding drops kernel-1 = 2 rows and columns.
            // Same padding would keep 28x28.
            var conv2d = keras.layers.Conv2D(
                filters: Filters,
                kernel_size: KernelSize == null ? null : KernelSize.ToArray(),
                strides: Strides == null ? null : Strides.ToArray(),
                padding: Padding,
                data_format: null,
                dilation_rate: null,
                groups: 1,
                activation: Activation,
                use_bias: true,
                kernel_initializer: KernelInitializer,
                bias_initializer: BiasInitializer,
                kernel_regularizer: null,
                bias_regularizer: null,
                activity_regularizer: null,
                name: GenerateName(ref layer_indexes)
                );
            
            var x = conv2d.Apply(tensors[parent_index]);
            
            return x;
        }
        
        public override string ToString()
        {
            return "Conv2D Layer";
        }

        /// <summary>
        /// Maps the enum to a Keras padding keyword. Any value other than valid or same returns the
        /// text "invalid padding" instead of throwing.
        /// </summary>
        public static string GetPadding(PaddingType padding_type)
        {
            switch (padding_type)
            {
                case PaddingType.valid:
                    return ("valid");

                case PaddingType.same:
                    return ("same");

            }

            return "invalid padding";

        }

    }

    // Layer ===================================================================================
    public class Conv2DTransposeLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return ("Conv2DTranspose"); } }

        public override string Name { get { return LayerName; } }
        public int Filters { get; set; }
        public Activation Activation { get; set; }

        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }
        public IInitializer KernelInitializer { get; set; }
        public IInitializer BiasInitializer { get; set; }

        /// <summary>
        /// Sizes per axis as in Conv2DLayer. A null list is passed on as a null array.
        /// </summary>
        public List<int> KernelSize { get; set; }
        public List<int> Strides { get; set; }
        public string Padding { get; set; }

        public Conv2DTransposeLayer(Guid parent, int filters, List<int> kernel_size = null,
            List<int> strides = null, string padding = "valid", List<Layer> upstream_layyers = null,
            Activation activation = null, ActivationType activationtype = ActivationType.None, IInitializer kernel_initializer = null, IInitializer bias_initializer = null)
        {
            Parent = parent;
            Filters = filters;
            KernelSize = kernel_size;
            Strides = strides;
            Padding = padding;
            UpstreamLayers = upstream_layyers;
            Activation = activation;
            ActivationType = activationtype;
            KernelInitializer = kernel_initializer;
            BiasInitializer = bias_initializer;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);

            

            // Unlike Conv2DLayer, this layer has use_bias set to false. Example: a 7x7 input with
            // kernel {3,3}, stride {2,2} and same padding gives 14x14 with Filters channels, while
            // valid padding gives (7-1)*2+3 = 15.
            var conv2d_transpose = keras.layers.Conv2DTranspose(
                filters: Filters,
                kernel_size: KernelSize == null ? null : KernelSize.ToArray(),
                strides: Strides == null ? null : Strides.ToArray(),
                padding: Padding,
                data_format: null,
                dilation_rate: null,
                activation: Activation,
                use_bias: false,
                kernel_initializer: KernelInitializer,
                bias_initializer: BiasInitializer,
                kernel_regularizer: null,
                bias_regularizer: null,
                activity_regularizer: null,
                name: GenerateName(ref layer_indexes)
                );

            return conv2d_transpose.Apply(tensors[parent_index]);
        }

        public override string ToString()
        {
            return "Conv2DTranspose Layer";
        }

        /// <summary>
        /// Same mapping as Conv2DLayer.GetPadding.
        /// </summary>
        public static string GetPadding(PaddingType padding_type)
        {
            switch (padding_type)
            {
                case PaddingType.valid:
                    return ("valid");

                case PaddingType.same:
                    return ("same");

            }

            return "invalid padding";

        }

    }

    // Layer ===================================================================================
    public class DenseLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "Dense"; } }

        public override string Name { get { return LayerName; } }
        /// <summary>
        /// Number of units. For a two-dimensional input this is also the value
        /// get_layers_description reports for the layer.
        /// </summary>
        public int Size { get; set; }
        public Activation Activation { get; set; }

        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }
        public IInitializer KernelInitializer { get; set; }
        public IInitializer BiasInitializer { get; set; }

        public DenseLayer(Guid parent, int size, List<Layer> upstream_layyers = null,
            Activation activation = null, ActivationType activationtype = ActivationType.None, IInitializer kernel_initializer = null, IInitializer bias_initializer = null)
        {
            Parent = parent;
            Size = size;
            UpstreamLayers = upstream_layyers;
            Activation = activation;
            ActivationType = activationtype;
            KernelInitializer = kernel_initializer;
            BiasInitializer = bias_initializer;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // This functional call takes the parent tensor directly instead of building a layer
            // and calling Apply. A (batch, 784) parent with Size 10 gives (batch, 10).
            var dense = keras.layers.dense(tensors[parent_index], Size, Activation, use_bias: true, KernelInitializer, BiasInitializer,name:GenerateName(ref layer_indexes));
            return dense;
        }


        public override string ToString()
        {
            return "Dense Layer";
        }
    }

    // Layer ===================================================================================
    public class DropuotLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "Dropout"; } }

        public override string Name { get { return LayerName; } }
        /// <summary>
        /// Fraction of inputs dropped during training, narrowed from double to float. For example,
        /// 0.25 zeroes about a quarter of the values and scales the rest by 1/0.75.
        /// </summary>
        public float Rate { get; set; }
        public Activation Activation { get; set; }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }
        public IInitializer KernelInitializer { get; set; }
        public IInitializer BiasInitializer { get; set; }

        public DropuotLayer(Guid parent, double rate, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            Rate = (float)rate;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // Keras applies dropout only in training, so at inference the tensor passes through
            // unchanged.
            var dropout = keras.layers.Dropout(Rate,name:GenerateName(ref layer_indexes) ).Apply(tensors[parent_index]);
            return dropout;
        }

        public override string ToString()
        {
            return "Dropout Layer";
        }
    }

    // Layer ===================================================================================
    public class FlattenLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "Flatten"; } }

        public override string Name { get { return LayerName; } }

        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        public FlattenLayer( Guid parent, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);

            // Collapses all dimensions except batch into one. For example, 5x5x64 becomes 1600,
            // the flat shape a following dense layer needs.
            var flatten = keras.layers.Flatten(name: GenerateName(ref layer_indexes)).Apply(tensors[parent_index]);
            return flatten;
        }


        public override string ToString()
        {
            return "Flatten Layer";
        }

    }

    // Layer ===================================================================================
    public class InputLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "Input"; } }

        public override string Name { get { return LayerName; } }
        public List<int> Shape { get; set; }
        public override Guid ID { get { return id; } }

        /// <summary>
        /// Shape has no batch dimension. An input layer has no parent, so nothing is upstream.
        /// </summary>
        public InputLayer(List<int> shape)
        {
            Shape = shape;
            UpstreamLayers = new List<Layer>();

            id = Guid.NewGuid();
        }

        /// <summary>
        /// The number of values of one sample, e.g. 784 for a 28x28x1 shape.
        /// </summary>
        public int GetSize()
        {
            // The fold starts at 1, so an empty shape gives 1.
            return Shape.Aggregate(1, (a, x) => a * x);
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            // Ignores tensors and layers and starts a new graph input of Shape plus a batch
            // dimension. ANN's input indexes must point at this layer's position in the list.
            return keras.Input(Shape.ToArray(), name: GenerateName(ref layer_indexes));
        }

        public override string ToString()
        {
            return "Input Layer";
        }
    }

    // Layer ===================================================================================
    public class MaxPooling2DLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "MaxPooling2D"; } }

        public override string Name { get { return LayerName; } }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        public List<int> PoolSize { get; set; }
        public List<int> Strides { get; set; }
        public string Padding { get; set; }

        /// <summary>
        /// Both pool_size and strides must be non-null, because ToKeras calls ToArray on them.
        /// </summary>
        public MaxPooling2DLayer(Guid parent, List<int> pool_size, List<int> strides, string padding = "valid", List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            PoolSize = pool_size;
            Strides = strides;
            Padding = padding;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // Example: a 2x2 pool with stride 2 halves 28x28 to 14x14.
            var pooling = keras.layers.MaxPooling2D(pool_size: PoolSize.ToArray(), strides: Strides.ToArray(), padding: Padding, name: GenerateName(ref layer_indexes));
            return pooling.Apply(tensors[parent_index]);
        }

        public override string ToString()
        {
            return "MaxPooling2D Layer";
        }
    }

    // Layer ===================================================================================
    public class LeakyReLULayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "LeakyReLU"; } }

        public override string Name { get { return LayerName; } }
        public float Alpha { get; set; }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        /// <summary>
        /// Alpha is narrowed to float. For example, 0.2 turns an input of -5 into -1.
        /// </summary>
        public LeakyReLULayer(Guid parent, double alpha, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            Alpha = (float)alpha;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // Negative values are multiplied by Alpha, positive ones pass unchanged.
            return keras.layers.LeakyReLU(alpha: Alpha, name: GenerateName(ref layer_indexes)).Apply(tensors[parent_index]);
        }

        public override string ToString()
        {
            return "LeakyReLU Layer";
        }
    }

    // Layer ===================================================================================
    public class ReshapeLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "Reshape"; } }

        public override string Name { get { return LayerName; } }
        public List<int> TargetShape { get; set; }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        /// <summary>
        /// The target shape has no batch dimension and must hold as many values as the parent's
        /// output.
        /// </summary>
        public ReshapeLayer(Guid parent, List<int> target_shape, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            TargetShape = target_shape;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // The batch dimension is kept in front. For example, a flat tensor of 1600 values can
            // become {5,5,64}.
            return keras.layers.Reshape(TargetShape.ToArray(), name: GenerateName(ref layer_indexes)).Apply(tensors[parent_index]);
        }

        public override string ToString()
        {
            return "Reshape Layer";
        }
    }

    // Layer ===================================================================================
    public class UpSampling2DLayer : Layer
    {
        private Guid id;
        public static string LayerName { get { return "UpSampling2D"; } }

        public override string Name { get { return LayerName; } }
        public Guid Parent { get; set; }
        public override Guid ID { get { return id; } }

        /// <summary>
        /// Takes no size argument, so the factor is the Keras default.
        /// </summary>
        public UpSampling2DLayer(Guid parent, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
            // As in the other layers, a Parent Guid that is not in the list gives -1 here, and the
            // tensor lookup then throws.
            int parent_index = layers.FindIndex(x => x.ID == Parent);
            // Repeats every row and column twice, e.g. 7x7 becomes 14x14.
            return keras.layers.UpSampling2D(name: GenerateName(ref layer_indexes)).Apply(tensors[parent_index]);
        }

        public override string ToString()
        {
            return "UpSampling2D Layer";
        }
    }
}
