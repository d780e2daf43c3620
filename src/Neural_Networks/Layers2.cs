using System;
using System.Collections.Generic;
using System.Linq;
using Tensorflow;
using static Tensorflow.KerasApi;

namespace Pug.Neural_Networks
{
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
            return Shape.Aggregate(1, (a, x) => a * x);
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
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

        public UpSampling2DLayer(Guid parent, List<Layer> upstream_layyers = null)
        {
            Parent = parent;
            UpstreamLayers = upstream_layyers;

            id = Guid.NewGuid();
        }

        public override Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes)
        {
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
