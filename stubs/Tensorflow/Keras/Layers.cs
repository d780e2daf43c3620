// Stand-in for TensorFlow.NET's Tensorflow.Keras.Layers: keras.layers and the layers the project
// builds (channels-last, batch first), each computing forward and backward through Tensor.Op.
using System;
using System.Linq;
using Tensorflow.Keras.Engine;
using Tensorflow.NumPy;

namespace Tensorflow.Keras.Layers
{
    public class LayersApi
    {
        public Layer Dense(int units, Activation activation = null, bool use_bias = true, IInitializer kernel_initializer = null, IInitializer bias_initializer = null, string name = null)
            => new Dense(units, activation, use_bias, kernel_initializer, bias_initializer, name);

        /// <summary>
        /// Builds a Dense layer and applies it to inputs at once.
        /// </summary>
        public Tensor dense(Tensor inputs, int units, Activation activation = null, bool use_bias = true, IInitializer kernel_initializer = null, IInitializer bias_initializer = null, string name = null)
            => Dense(units, activation, use_bias, kernel_initializer, bias_initializer, name).Apply(inputs);

        /// <summary>
        /// kernel_size 5x5 and strides 1x1 when null. Only channels-last data, no dilation, one
        /// group and no regularizers: data_format, dilation_rate, groups and the regularizers are
        /// not used.
        /// </summary>
        public Layer Conv2D(int filters, int[] kernel_size = null, int[] strides = null, string padding = "valid", string data_format = null, int[] dilation_rate = null, int groups = 1,
            Activation activation = null, bool use_bias = true, IInitializer kernel_initializer = null, IInitializer bias_initializer = null,
            object kernel_regularizer = null, object bias_regularizer = null, object activity_regularizer = null, string name = null)
            => new Conv2D(filters, kernel_size, strides, padding, false, activation, use_bias, kernel_initializer, bias_initializer, name);

        /// <summary>
        /// As Conv2D, but the transpose: stride s makes the image s times larger ("same") or
        /// s times larger plus max(kernel - s, 0) ("valid").
        /// </summary>
        public Layer Conv2DTranspose(int filters, int[] kernel_size = null, int[] strides = null, string padding = "valid", string data_format = null, int[] dilation_rate = null,
            Activation activation = null, bool use_bias = true, IInitializer kernel_initializer = null, IInitializer bias_initializer = null,
            object kernel_regularizer = null, object bias_regularizer = null, object activity_regularizer = null, string name = null)
            => new Conv2DTranspose(filters, kernel_size, strides, padding, activation, use_bias, kernel_initializer, bias_initializer, name);

        /// <summary>
        /// pool_size 2x2 when null; strides the pool size when null.
        /// </summary>
        public Layer MaxPooling2D(int[] pool_size = null, int[] strides = null, string padding = "valid", string name = null)
            => new MaxPooling2D(pool_size ?? new[] { 2, 2 }, strides ?? pool_size ?? new[] { 2, 2 }, padding, name);

        public Layer Flatten(string name = null) => new Flatten(name);

        public Layer Reshape(Shape target_shape, string name = null) => new Reshape(target_shape.dims.Select(d => (int)d).ToArray(), name);

        public Layer Dropout(float rate, string name = null) => new Dropout(rate, name);

        public Layer LeakyReLU(float alpha = 0.3f, string name = null) => new LeakyReLU(alpha, name);

        /// <summary>
        /// Normalizes over the last (channel) axis, the only axis supported.
        /// </summary>
        public Layer BatchNormalization(int axis = -1, float momentum = 0.99f, string name = null) => new BatchNormalization(momentum, name);

        /// <summary>
        /// Nearest-neighbour upsampling, 2x2 when size is null.
        /// </summary>
        public Layer UpSampling2D(int[] size = null, string name = null) => new UpSampling2D(size ?? new[] { 2, 2 }, name);
    }

    public class InputLayer : Layer
    {
        internal readonly KerasTensor Output;

        internal InputLayer(Shape shape, string name) : base(name, "input")
        {
            var dims = new[] { -1 }.Concat(shape.dims.Select(d => (int)d)).ToArray();
            Output = new KerasTensor(dims);
            new Node(this, null, Output);
        }

        internal override int[] OutputShape(int[] inputDims) => inputDims;

        internal override Tensor Call(Tensor x, bool training) => x;
    }

    /// <summary>
    /// activation(x . kernel + bias) over the last axis; kernel Glorot uniform and bias zeros by
    /// default.
    /// </summary>
    public class Dense : Layer
    {
        readonly int units;
        readonly Activation activation;
        readonly bool useBias;
        readonly IInitializer kernelInitializer, biasInitializer;
        ResourceVariable kernel, bias;

        internal Dense(int units, Activation activation, bool use_bias, IInitializer kernel_initializer, IInitializer bias_initializer, string name)
            : base(name, "dense")
        {
            this.units = units;
            this.activation = activation;
            useBias = use_bias;
            kernelInitializer = kernel_initializer ?? KerasApi.keras.initializers.GlorotUniform();
            biasInitializer = bias_initializer ?? KerasApi.keras.initializers.Zeros();
        }

        protected override void Build(int[] inputDims)
        {
            kernel = AddWeight("kernel", new[] { inputDims.Last(), units }, kernelInitializer);
            bias = useBias ? AddWeight("bias", new[] { units }, biasInitializer) : null;
        }

        internal override int[] OutputShape(int[] inputDims) => inputDims.Take(inputDims.Length - 1).Concat(new[] { units }).ToArray();

        internal override Tensor Call(Tensor x, bool training)
        {
            float[] xd = x.Data, w = kernel.Data, b = bias?.Data;
            int m = units, k = w.Length / m, rows = xd.Length / k;
            var od = new float[rows * m];
            for (int r = 0; r < rows; r++)
            {
                for (int j = 0; j < m && b != null; j++)
                {
                    od[r * m + j] = b[j];
                }
                for (int i = 0; i < k; i++)
                {
                    var xv = xd[r * k + i];
                    for (int j = 0; j < m && xv != 0; j++)
                    {
                        od[r * m + j] += xv * w[i * m + j];
                    }
                }
            }
            var inputs = b == null ? new[] { x, kernel } : new[] { x, kernel, bias };
            var output = Tensor.Op(od, OutputShape(x.Dims), inputs, g =>
            {
                var gx = new float[xd.Length];
                var gw = new float[w.Length];
                var gb = new float[m];
                for (int r = 0; r < rows; r++)
                {
                    for (int j = 0; j < m; j++)
                    {
                        gb[j] += g[r * m + j];
                    }
                    for (int i = 0; i < k; i++)
                    {
                        var xv = xd[r * k + i];
                        var sum = 0f;
                        for (int j = 0; j < m; j++)
                        {
                            sum += g[r * m + j] * w[i * m + j];
                            gw[i * m + j] += g[r * m + j] * xv;
                        }
                        gx[r * k + i] = sum;
                    }
                }
                return new[] { gx, gw, gb };
            });
            return activation == null ? output : activation(output);
        }
    }

    /// <summary>
    /// Conv2D, and with transpose the work of Conv2DTranspose. Kernel (kh, kw, in, filters) for
    /// Conv2D and (kh, kw, filters, in) for the transpose. Both pair each position of the smaller
    /// grid (the convolution's output, the transpose's input) and each kernel tap with the
    /// position stride * small + tap - pad of the larger grid.
    /// </summary>
    public class Conv2D : Layer
    {
        readonly int filters;
        readonly int[] kernelSize, strides;
        readonly bool same, transpose, useBias;
        readonly Activation activation;
        readonly IInitializer kernelInitializer, biasInitializer;
        ResourceVariable kernel, bias;

        internal Conv2D(int filters, int[] kernel_size, int[] strides, string padding, bool transpose, Activation activation, bool use_bias,
            IInitializer kernel_initializer, IInitializer bias_initializer, string name)
            : base(name, transpose ? "conv2d_transpose" : "conv2d")
        {
            this.filters = filters;
            kernelSize = kernel_size ?? new[] { 5, 5 };
            this.strides = strides ?? new[] { 1, 1 };
            same = padding == "same";
            this.transpose = transpose;
            this.activation = activation;
            useBias = use_bias;
            kernelInitializer = kernel_initializer ?? KerasApi.keras.initializers.GlorotUniform();
            biasInitializer = bias_initializer ?? KerasApi.keras.initializers.Zeros();
        }

        protected override void Build(int[] inputDims)
        {
            var channels = inputDims[3];
            kernel = AddWeight("kernel", transpose ? new[] { kernelSize[0], kernelSize[1], filters, channels } : new[] { kernelSize[0], kernelSize[1], channels, filters }, kernelInitializer);
            bias = useBias ? AddWeight("bias", new[] { filters }, biasInitializer) : null;
        }

        /// <summary>
        /// Output size along one axis and the padding before it (for the transpose, of the
        /// convolution it reverses).
        /// </summary>
        (int size, int pad) Geometry(int size, int k, int s)
        {
            if (!transpose)
            {
                return Pooled(size, k, s, same);
            }
            return same ? (size * s, Math.Max((size - 1) * s + k - size * s, 0) / 2) : (size * s + Math.Max(k - s, 0), 0);
        }

        internal static (int size, int pad) Pooled(int size, int k, int s, bool same)
        {
            if (!same)
            {
                return ((size - k) / s + 1, 0);
            }
            var output = (size + s - 1) / s;
            return (output, Math.Max((output - 1) * s + k - size, 0) / 2);
        }

        internal override int[] OutputShape(int[] inputDims)
            => new[] { inputDims[0], Geometry(inputDims[1], kernelSize[0], strides[0]).size, Geometry(inputDims[2], kernelSize[1], strides[1]).size, filters };

        internal override Tensor Call(Tensor x, bool training)
        {
            var dims = OutputShape(x.Dims);
            dims[0] = x.Dims[0];
            var cout = filters;
            var pads = new[] { Geometry(x.Dims[1], kernelSize[0], strides[0]).pad, Geometry(x.Dims[2], kernelSize[1], strides[1]).pad };
            // The smaller and the larger grid: (batch, height, width, channels) of each.
            var small = transpose ? x.Dims : dims;
            var large = transpose ? dims : x.Dims;
            float[] xd = x.Data, w = kernel.Data, b = bias?.Data;
            var od = new float[Tensor.Prod(dims)];
            if (transpose)
            {
                Taps(small, large, pads, xd, null, w, null, od, null);
            }
            else
            {
                Taps(small, large, pads, null, xd, w, od, null, null);
            }
            for (int i = 0; i < od.Length && b != null; i++)
            {
                od[i] += b[i % cout];
            }
            var inputs = b == null ? new[] { x, kernel } : new[] { x, kernel, bias };
            var output = Tensor.Op(od, dims, inputs, g =>
            {
                var gx = new float[xd.Length];
                var gw = new float[w.Length];
                var gb = new float[cout];
                if (transpose)
                {
                    Taps(small, large, pads, xd, g, w, gx, null, gw);
                }
                else
                {
                    Taps(small, large, pads, g, xd, w, null, gx, gw);
                }
                for (int i = 0; i < g.Length; i++)
                {
                    gb[i % cout] += g[i];
                }
                return new[] { gx, gw, gb };
            });
            return activation == null ? output : activation(output);
        }

        /// <summary>
        /// For each small grid position, kernel tap t and channel pair (i of the small grid, o of
        /// the large) with kernel index k of (t, o, i), as both kernels are (kh, kw, large, small):
        /// outS[i] += l[o] * w[k], outL[o] += s[i] * w[k], outW[k] += s[i] * l[o] (null: skipped).
        /// </summary>
        void Taps(int[] small, int[] large, int[] pads, float[] s, float[] l, float[] w, float[] outS, float[] outL, float[] outW)
        {
            int kh = kernelSize[0], kw = kernelSize[1], cs = small[3], cl = large[3];
            for (int p = 0; p < small[0] * small[1] * small[2]; p++)
            {
                int img = p / (small[1] * small[2]), sy = p / small[2] % small[1], sx = p % small[2];
                for (int t = 0; t < kh * kw; t++)
                {
                    int ly = sy * strides[0] + t / kw - pads[0], lx = sx * strides[1] + t % kw - pads[1];
                    if (ly < 0 || ly >= large[1] || lx < 0 || lx >= large[2])
                    {
                        continue;
                    }
                    int so = p * cs, lo = ((img * large[1] + ly) * large[2] + lx) * cl;
                    for (int i = 0; i < cs; i++)
                    {
                        for (int o = 0; o < cl; o++)
                        {
                            var k = (t * cl + o) * cs + i;
                            if (outS != null)
                            {
                                outS[so + i] += l[lo + o] * w[k];
                            }
                            if (outL != null)
                            {
                                outL[lo + o] += s[so + i] * w[k];
                            }
                            if (outW != null)
                            {
                                outW[k] += s[so + i] * l[lo + o];
                            }
                        }
                    }
                }
            }
        }
    }

    public class Conv2DTranspose : Conv2D
    {
        internal Conv2DTranspose(int filters, int[] kernel_size, int[] strides, string padding, Activation activation, bool use_bias,
            IInitializer kernel_initializer, IInitializer bias_initializer, string name)
            : base(filters, kernel_size, strides, padding, true, activation, use_bias, kernel_initializer, bias_initializer, name)
        {
        }
    }

    public class MaxPooling2D : Layer
    {
        readonly int[] poolSize, strides;
        readonly bool same;

        internal MaxPooling2D(int[] pool_size, int[] strides, string padding, string name) : base(name, "max_pooling2d")
        {
            poolSize = pool_size;
            this.strides = strides;
            same = padding == "same";
        }

        internal override int[] OutputShape(int[] inputDims)
            => new[] { inputDims[0], Conv2D.Pooled(inputDims[1], poolSize[0], strides[0], same).size, Conv2D.Pooled(inputDims[2], poolSize[1], strides[1], same).size, inputDims[3] };

        internal override Tensor Call(Tensor x, bool training)
        {
            var dims = OutputShape(x.Dims);
            dims[0] = x.Dims[0];
            int h = x.Dims[1], w = x.Dims[2], c = x.Dims[3];
            int pt = Conv2D.Pooled(h, poolSize[0], strides[0], same).pad, pl = Conv2D.Pooled(w, poolSize[1], strides[1], same).pad;
            var xd = x.Data;
            var od = new float[Tensor.Prod(dims)];
            // The input index each output takes its value from.
            var from = new int[od.Length];
            for (int o = 0; o < od.Length; o++)
            {
                int img = o / (dims[1] * dims[2] * c), oy = o / (dims[2] * c) % dims[1], ox = o / c % dims[2], ch = o % c;
                od[o] = float.NegativeInfinity;
                for (int py = 0; py < poolSize[0]; py++)
                {
                    for (int px = 0; px < poolSize[1]; px++)
                    {
                        int iy = oy * strides[0] + py - pt, ix = ox * strides[1] + px - pl;
                        var i = ((img * h + iy) * w + ix) * c + ch;
                        if (iy >= 0 && iy < h && ix >= 0 && ix < w && xd[i] > od[o])
                        {
                            od[o] = xd[i];
                            from[o] = i;
                        }
                    }
                }
            }
            return Tensor.Op(od, dims, new[] { x }, g =>
            {
                var gx = new float[xd.Length];
                for (int o = 0; o < g.Length; o++)
                {
                    gx[from[o]] += g[o];
                }
                return new[] { gx };
            });
        }
    }

    public class UpSampling2D : Layer
    {
        readonly int[] size;

        internal UpSampling2D(int[] size, string name) : base(name, "up_sampling2d")
        {
            this.size = size;
        }

        internal override int[] OutputShape(int[] inputDims) => new[] { inputDims[0], inputDims[1] * size[0], inputDims[2] * size[1], inputDims[3] };

        internal override Tensor Call(Tensor x, bool training)
        {
            var dims = OutputShape(x.Dims);
            dims[0] = x.Dims[0];
            int h = x.Dims[1], w = x.Dims[2], c = x.Dims[3];
            var xd = x.Data;
            // Each output copies the input at its position divided by size.
            var from = new int[Tensor.Prod(dims)];
            for (int o = 0; o < from.Length; o++)
            {
                int img = o / (dims[1] * dims[2] * c), oy = o / (dims[2] * c) % dims[1], ox = o / c % dims[2];
                from[o] = ((img * h + oy / size[0]) * w + ox / size[1]) * c + o % c;
            }
            return Tensor.Op(from.Select(i => xd[i]).ToArray(), dims, new[] { x }, g =>
            {
                var gx = new float[xd.Length];
                for (int o = 0; o < g.Length; o++)
                {
                    gx[from[o]] += g[o];
                }
                return new[] { gx };
            });
        }
    }

    /// <summary>
    /// Reshape to the target shape (batch kept), or without one Flatten to (batch, size).
    /// </summary>
    public class Reshape : Layer
    {
        readonly int[] targetShape;

        internal Reshape(int[] target_shape, string name, string kind = "reshape") : base(name, kind)
        {
            targetShape = target_shape;
        }

        /// <summary>
        /// A -1 in the target shape is copied into the output shape as it stands in this stub and
        /// is not worked out from the input's size, unlike Keras, which infers that one dimension.
        /// </summary>
        internal override int[] OutputShape(int[] inputDims)
            => new[] { inputDims[0] }.Concat(targetShape ?? new[] { Tensor.Prod(inputDims.Skip(1).ToArray()) }).ToArray();

        internal override Tensor Call(Tensor x, bool training)
        {
            var dims = OutputShape(x.Dims);
            dims[0] = x.Dims[0];
            return Tensor.Op(x.Data, dims, new[] { x }, g => new[] { g });
        }
    }

    public class Flatten : Reshape
    {
        internal Flatten(string name) : base(null, name, "flatten")
        {
        }
    }

    /// <summary>
    /// In training, zeroes each value with probability rate and scales the others by
    /// 1 / (1 - rate); otherwise passes the input through.
    /// </summary>
    public class Dropout : Layer
    {
        readonly float rate;

        internal Dropout(float rate, string name) : base(name, "dropout")
        {
            this.rate = rate;
        }

        internal override int[] OutputShape(int[] inputDims) => inputDims;

        internal override Tensor Call(Tensor x, bool training)
        {
            if (!training)
            {
                return x;
            }
            var mask = x.Data.Select(v => np.random.Rng.NextDouble() < rate ? 0f : 1 / (1 - rate)).ToArray();
            return Tensor.Binary(x, new Tensor(mask, x.Dims), (a, m) => a * m, (a, m) => m, (a, m) => 0);
        }
    }

    public class LeakyReLU : Layer
    {
        readonly float alpha;

        internal LeakyReLU(float alpha, string name) : base(name, "leaky_re_lu")
        {
            this.alpha = alpha;
        }

        internal override int[] OutputShape(int[] inputDims) => inputDims;

        internal override Tensor Call(Tensor x, bool training) => Tensor.Unary(x, v => v > 0 ? v : alpha * v, (v, o) => v > 0 ? 1 : alpha);
    }

    /// <summary>
    /// gamma * (x - mean) / sqrt(variance + 0.001) + beta per channel (last axis): in training
    /// with the batch's mean and variance, which also move the moving statistics by
    /// (1 - momentum); otherwise with the moving statistics.
    /// </summary>
    public class BatchNormalization : Layer
    {
        const float Epsilon = 1e-3f;
        readonly float momentum;
        ResourceVariable gamma, beta, movingMean, movingVariance;

        internal BatchNormalization(float momentum, string name) : base(name, "batch_normalization")
        {
            this.momentum = momentum;
        }

        protected override void Build(int[] inputDims)
        {
            var channels = new[] { inputDims.Last() };
            var initializers = KerasApi.keras.initializers;
            gamma = AddWeight("gamma", channels, initializers.Ones());
            beta = AddWeight("beta", channels, initializers.Zeros());
            movingMean = AddWeight("moving_mean", channels, initializers.Zeros(), false);
            movingVariance = AddWeight("moving_variance", channels, initializers.Ones(), false);
        }

        internal override int[] OutputShape(int[] inputDims) => inputDims;

        internal override Tensor Call(Tensor x, bool training)
        {
            float[] xd = x.Data, gd = gamma.Data, bd = beta.Data;
            int c = gd.Length, m = xd.Length / c;
            var mean = new float[c];
            var variance = new float[c];
            if (training)
            {
                for (int i = 0; i < xd.Length; i++)
                {
                    mean[i % c] += xd[i] / m;
                }
                for (int i = 0; i < xd.Length; i++)
                {
                    variance[i % c] += (xd[i] - mean[i % c]) * (xd[i] - mean[i % c]) / m;
                }
                movingMean.Data = movingMean.Data.Select((v, j) => v * momentum + mean[j] * (1 - momentum)).ToArray();
                movingVariance.Data = movingVariance.Data.Select((v, j) => v * momentum + variance[j] * (1 - momentum)).ToArray();
            }
            else
            {
                mean = movingMean.Data;
                variance = movingVariance.Data;
            }
            var invStd = variance.Select(v => 1 / (float)Math.Sqrt(v + Epsilon)).ToArray();
            var xhat = xd.Select((v, i) => (v - mean[i % c]) * invStd[i % c]).ToArray();
            var od = xhat.Select((v, i) => gd[i % c] * v + bd[i % c]).ToArray();
            return Tensor.Op(od, x.Dims, new Tensor[] { x, gamma, beta }, g =>
            {
                var gGamma = new float[c];
                var gBeta = new float[c];
                for (int i = 0; i < g.Length; i++)
                {
                    gGamma[i % c] += g[i] * xhat[i];
                    gBeta[i % c] += g[i];
                }
                // With batch statistics the mean and variance depend on x as well.
                var gx = g.Select((v, i) => training
                    ? gd[i % c] * invStd[i % c] * (v - gBeta[i % c] / m - xhat[i] * gGamma[i % c] / m)
                    : gd[i % c] * invStd[i % c] * v).ToArray();
                return new[] { gx, gGamma, gBeta };
            });
        }
    }
}
