// Stand-in for TensorFlow.NET's KerasApi (the keras entry point: layers, optimizers, losses,
// activations, initializers, datasets, Input and Model), its activations and initializers, and
// the tf.*_initializer functions.
using System;
using System.Collections.Generic;
using System.Linq;
using Tensorflow.Keras;
using Tensorflow.Keras.Datasets;
using Tensorflow.Keras.Engine;
using Tensorflow.Keras.Layers;
using Tensorflow.Keras.Losses;
using Tensorflow.Keras.Optimizers;
using Tensorflow.NumPy;

namespace Tensorflow
{
    public static class KerasApi
    {
        public static readonly KerasInterface keras = new KerasInterface();
    }

    /// <summary>
    /// Makes the starting values of a weight of the given shape.
    /// </summary>
    public interface IInitializer
    {
        float[] Generate(int[] shape);
    }

    public partial class tensorflow
    {
        /// <summary>
        /// keras.initializers.VarianceScaling(factor, mode, distribution); seed and dtype are not used.
        /// </summary>
        public IInitializer variance_scaling_initializer(float factor = 2f, string mode = "fan_in", string distribution = "truncated_normal", int? seed = null, TF_DataType dtype = TF_DataType.TF_FLOAT)
            => KerasApi.keras.initializers.VarianceScaling(factor, mode, distribution);

        /// <summary>
        /// keras.initializers.RandomNormal(mean, stddev); seed and dtype are not used.
        /// </summary>
        public IInitializer random_normal_initializer(float mean = 0f, float stddev = 1f, int? seed = null, TF_DataType dtype = TF_DataType.TF_FLOAT)
            => KerasApi.keras.initializers.RandomNormal(mean, stddev);

        public IInitializer constant_initializer(float value) => KerasApi.keras.initializers.Constant(value);
    }
}

namespace Tensorflow.Keras
{
    public delegate Tensor Activation(Tensor features, string name = null);

    public class KerasInterface
    {
        public LayersApi layers { get; } = new LayersApi();
        public OptimizerApi optimizers { get; } = new OptimizerApi();
        public LossesApi losses { get; } = new LossesApi();
        public Activations activations { get; } = new Activations();
        public InitializersApi initializers { get; } = new InitializersApi();
        public DatasetsApi datasets { get; } = new DatasetsApi();

        /// <summary>
        /// A symbolic input of the given shape per sample (the batch dimension comes first, None).
        /// </summary>
        public Tensors Input(Shape shape, string name = null) => new InputLayer(shape, name).Output;

        public IModel Model(IEnumerable<Tensor> inputs, IEnumerable<Tensor> outputs, string name = null) => new Model(inputs, outputs, name);
    }

    public class Activations
    {
        public Activation Linear { get; } = (x, name) => x;

        public Activation Relu { get; } = (x, name) => Tensor.Unary(x, v => v > 0 ? v : 0, (v, o) => v > 0 ? 1 : 0);

        public Activation Sigmoid { get; } = (x, name) => Tensor.Unary(x, v => 1 / (1 + (float)Math.Exp(-v)), (v, o) => o * (1 - o));

        public Activation Tanh { get; } = (x, name) => Tensor.Unary(x, v => (float)Math.Tanh(v), (v, o) => 1 - o * o);

        /// <summary>
        /// Softmax over the last axis.
        /// </summary>
        public Activation Softmax { get; } = (x, name) =>
        {
            var xd = x.Data;
            var c = x.Dims.Last();
            var od = new float[xd.Length];
            for (int r = 0; r < xd.Length; r += c)
            {
                var max = xd.Skip(r).Take(c).Max();
                var sum = 0.0;
                for (int j = r; j < r + c; j++)
                {
                    od[j] = (float)Math.Exp(xd[j] - max);
                    sum += od[j];
                }
                for (int j = r; j < r + c; j++)
                {
                    od[j] = (float)(od[j] / sum);
                }
            }
            return Tensor.Op(od, x.Dims, new[] { x }, g =>
            {
                var gx = new float[xd.Length];
                for (int r = 0; r < xd.Length; r += c)
                {
                    var dot = 0f;
                    for (int j = r; j < r + c; j++)
                    {
                        dot += g[j] * od[j];
                    }
                    for (int j = r; j < r + c; j++)
                    {
                        gx[j] = od[j] * (g[j] - dot);
                    }
                }
                return new[] { gx };
            });
        };
    }

    public class InitializersApi
    {
        /// <summary>
        /// Draws each value of a shape with the draw that make gives for that shape.
        /// </summary>
        class Initializer : IInitializer
        {
            readonly Func<int[], Func<float>> make;

            public Initializer(Func<int[], Func<float>> make)
            {
                this.make = make;
            }

            public float[] Generate(int[] shape)
            {
                var draw = make(shape);
                var data = new float[Tensor.Prod(shape)];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = draw();
                }
                return data;
            }
        }

        static Random Rng => np.random.Rng;

        static float Uniform(float min, float max) => min + (max - min) * (float)Rng.NextDouble();

        /// <summary>
        /// A standard normal draw within two standard deviations (redrawn otherwise).
        /// </summary>
        static float Truncated()
        {
            var v = np.random.Gaussian();
            return Math.Abs(v) <= 2 ? v : Truncated();
        }

        public IInitializer Zeros() => Constant(0);

        public IInitializer Ones() => Constant(1);

        public IInitializer Constant(float value) => new Initializer(shape => () => value);

        public IInitializer RandomUniform(float minval = -0.05f, float maxval = 0.05f) => new Initializer(shape => () => Uniform(minval, maxval));

        public IInitializer RandomNormal(float mean = 0f, float stddev = 0.05f) => new Initializer(shape => () => mean + stddev * np.random.Gaussian());

        public IInitializer TruncatedNormal(float mean = 0f, float stddev = 0.05f) => new Initializer(shape => () => mean + stddev * Truncated());

        public IInitializer GlorotUniform() => VarianceScaling(1, "fan_avg", "uniform");

        public IInitializer HeNormal() => VarianceScaling(2, "fan_in", "truncated_normal");

        /// <summary>
        /// Spread scale / n, n the fan in, fan out or their mean (mode): for a kernel (..., in, out)
        /// fan in = in and fan out = out times the product of the leading dimensions. Distribution
        /// "uniform", "normal" (untruncated) or "truncated_normal".
        /// </summary>
        public IInitializer VarianceScaling(float scale = 1f, string mode = "fan_in", string distribution = "truncated_normal") => new Initializer(shape =>
        {
            var receptive = Tensor.Prod(shape.Take(Math.Max(shape.Length - 2, 0)).ToArray());
            var fanIn = shape.Length < 2 ? shape[0] : shape[shape.Length - 2] * receptive;
            var fanOut = shape.Length < 2 ? shape[0] : shape[shape.Length - 1] * receptive;
            var n = mode == "fan_in" ? fanIn : mode == "fan_out" ? fanOut : (fanIn + fanOut) / 2f;
            var variance = scale / Math.Max(1f, n);
            if (distribution == "uniform")
            {
                var limit = (float)Math.Sqrt(3 * variance);
                return () => Uniform(-limit, limit);
            }
            if (distribution == "normal")
            {
                var stddev = (float)Math.Sqrt(variance);
                return () => stddev * np.random.Gaussian();
            }
            // 0.8796... is the standard deviation of a standard normal truncated at two.
            var truncatedStddev = (float)(Math.Sqrt(variance) / 0.87962566103423978);
            return () => truncatedStddev * Truncated();
        });
    }
}
