// Stand-in for TensorFlow.NET's Tensor, Shape, Tensors and TF_DataType: row-major float values with
// a shape and a dtype tag, computed eagerly in managed code; every differentiable op records on the
// open GradientTapes what its gradient needs.
using System;
using System.Collections.Generic;
using System.Linq;
using Tensorflow.NumPy;

namespace Tensorflow
{
    public enum TF_DataType
    {
        DtInvalid = 0,
        TF_FLOAT = 1,
        TF_INT32 = 3,
        TF_UINT8 = 4,
    }

    public class Tensor
    {
        /// <summary>
        /// Every dtype keeps its values as floats here, so an int32 or uint8 tensor holds integers
        /// exactly only up to 2^24 (16,777,216). TensorFlow stores int32 data as 32-bit integers.
        /// </summary>
        internal float[] Data;
        internal int[] Dims;
        public TF_DataType dtype;

        internal Tensor(float[] data, int[] dims, TF_DataType dtype = TF_DataType.TF_FLOAT)
        {
            Data = data;
            Dims = dims;
            this.dtype = dtype;
        }

        /// <summary>
        /// A differentiable op: the result holds data/dims; each open tape that tracks an input
        /// records backward, which maps dL/dout to dL/dinput per input (null: no gradient).
        /// </summary>
        internal static Tensor Op(float[] data, int[] dims, Tensor[] inputs, Func<float[], float[][]> backward)
        {
            var result = new Tensor(data, dims);
            GradientTape.Record(result, inputs, backward);
            return result;
        }

        public Shape shape => new Shape(dims);
        public long[] dims => Dims.Select(d => (long)d).ToArray();
        public int ndim => Dims.Length;
        public long size => Data.Length;

        public NDArray numpy() => new NDArray((float[])Data.Clone(), (int[])Dims.Clone(), dtype);

        public T[] ToArray<T>()
        {
            if (typeof(T) == typeof(float))
            {
                return (T[])(object)Data.Clone();
            }
            return Data.Select(v => (T)Convert.ChangeType(v, typeof(T))).ToArray();
        }

        public override string ToString() => $"tf.Tensor: shape={shape}, dtype={dtype}, numpy={numpy()}";

        internal static int Prod(int[] dims)
        {
            var p = 1;
            foreach (var d in dims)
            {
                p *= d;
            }
            return p;
        }

        internal static Tensor Scalar(float value) => new Tensor(new[] { value }, new int[0]);

        /// <summary>
        /// Element-wise op on one tensor; df gives d(out)/d(in) from the input and output values.
        /// </summary>
        internal static Tensor Unary(Tensor x, Func<float, float> f, Func<float, float, float> df)
        {
            var xd = x.Data;
            var od = new float[xd.Length];
            for (int i = 0; i < xd.Length; i++)
            {
                od[i] = f(xd[i]);
            }
            return Op(od, x.Dims, new[] { x }, g =>
            {
                var gx = new float[xd.Length];
                for (int i = 0; i < xd.Length; i++)
                {
                    gx[i] = g[i] * df(xd[i], od[i]);
                }
                return new[] { gx };
            });
        }

        /// <summary>
        /// Element-wise op on two tensors broadcast numpy-style (shapes aligned on trailing dims);
        /// da/db give d(out)/da and d(out)/db from a, b; gradients are summed over broadcast dims.
        /// </summary>
        internal static Tensor Binary(Tensor a, Tensor b, Func<float, float, float> f,
            Func<float, float, float> da, Func<float, float, float> db)
        {
            var dims = BroadcastDims(a.Dims, b.Dims);
            var ma = IndexMap(a.Dims, dims);
            var mb = IndexMap(b.Dims, dims);
            float[] ad = a.Data, bd = b.Data;
            var od = new float[Prod(dims)];
            for (int i = 0; i < od.Length; i++)
            {
                od[i] = f(ad[ma == null ? i : ma[i]], bd[mb == null ? i : mb[i]]);
            }
            var result = Op(od, dims, new[] { a, b }, g =>
            {
                var ga = new float[ad.Length];
                var gb = new float[bd.Length];
                for (int i = 0; i < g.Length; i++)
                {
                    int ia = ma == null ? i : ma[i], ib = mb == null ? i : mb[i];
                    ga[ia] += g[i] * da(ad[ia], bd[ib]);
                    gb[ib] += g[i] * db(ad[ia], bd[ib]);
                }
                return new[] { ga, gb };
            });
            // Mixed dtypes are not rejected here: when the input tags differ, the result keeps the
            // TF_FLOAT tag that the new Tensor starts with. TensorFlow's element-wise ops require
            // both inputs to share a dtype. For example, an int32 tensor times the float 2 gives a
            // TF_FLOAT result here.
            if (a.dtype == b.dtype)
            {
                result.dtype = a.dtype;
            }
            return result;
        }

        static int[] BroadcastDims(int[] a, int[] b)
        {
            var n = Math.Max(a.Length, b.Length);
            var dims = new int[n];
            for (int i = 0; i < n; i++)
            {
                var x = i - n + a.Length >= 0 ? a[i - n + a.Length] : 1;
                var y = i - n + b.Length >= 0 ? b[i - n + b.Length] : 1;
                if (x != y && x != 1 && y != 1)
                {
                    throw new ArgumentException($"Incompatible shapes: {new Shape(a)} vs. {new Shape(b)}");
                }
                dims[i] = x == 1 ? y : x;
            }
            return dims;
        }

        /// <summary>
        /// For each element of a tensor of shape dims, the flat index into src broadcast to dims;
        /// null when src already has that shape.
        /// </summary>
        static int[] IndexMap(int[] src, int[] dims)
        {
            if (src.SequenceEqual(dims))
            {
                return null;
            }
            int n = dims.Length, off = n - src.Length, s = 1;
            var strides = new int[n];
            for (int i = n - 1; i >= off; i--)
            {
                strides[i] = src[i - off] == 1 ? 0 : s;
                s *= src[i - off];
            }
            var map = new int[Prod(dims)];
            var idx = new int[n];
            for (int f = 0; f < map.Length; f++)
            {
                var p = 0;
                for (int i = 0; i < n; i++)
                {
                    p += idx[i] * strides[i];
                }
                map[f] = p;
                for (int i = n - 1; i >= 0 && ++idx[i] == dims[i]; i--)
                {
                    idx[i] = 0;
                }
            }
            return map;
        }

        internal static Tensor Add(Tensor a, Tensor b) => Binary(a, b, (x, y) => x + y, (x, y) => 1, (x, y) => 1);
        internal static Tensor Sub(Tensor a, Tensor b) => Binary(a, b, (x, y) => x - y, (x, y) => 1, (x, y) => -1);
        internal static Tensor Mul(Tensor a, Tensor b) => Binary(a, b, (x, y) => x * y, (x, y) => y, (x, y) => x);
        internal static Tensor Div(Tensor a, Tensor b)
        {
            var result = Binary(a, b, (x, y) => x / y, (x, y) => 1 / y, (x, y) => -x / (y * y));
            result.dtype = TF_DataType.TF_FLOAT;
            return result;
        }

        public static Tensor operator +(Tensor a, Tensor b) => Add(a, b);
        public static Tensor operator +(Tensor a, float b) => Add(a, Scalar(b));
        public static Tensor operator +(float a, Tensor b) => Add(Scalar(a), b);
        public static Tensor operator -(Tensor a, Tensor b) => Sub(a, b);
        public static Tensor operator -(Tensor a, float b) => Sub(a, Scalar(b));
        public static Tensor operator -(float a, Tensor b) => Sub(Scalar(a), b);
        public static Tensor operator *(Tensor a, Tensor b) => Mul(a, b);
        public static Tensor operator *(Tensor a, float b) => Mul(a, Scalar(b));
        public static Tensor operator *(float a, Tensor b) => Mul(Scalar(a), b);
        public static Tensor operator /(Tensor a, Tensor b) => Div(a, b);
        public static Tensor operator /(Tensor a, float b) => Div(a, Scalar(b));
        public static Tensor operator /(float a, Tensor b) => Div(Scalar(a), b);
        public static Tensor operator -(Tensor a) => Unary(a, x => -x, (x, y) => -1);
    }

    public class Shape
    {
        public long[] dims;

        public Shape(params long[] dims)
        {
            this.dims = dims;
        }

        public Shape(params int[] dims)
        {
            this.dims = dims.Select(d => (long)d).ToArray();
        }

        public int ndim => dims.Length;
        public long size => dims.Aggregate(1L, (p, d) => p * d);
        public long this[int index] => dims[index];

        public static implicit operator Shape(int dim) => new Shape(dim);
        public static implicit operator Shape(int[] dims) => new Shape(dims);
        public static implicit operator Shape(long[] dims) => new Shape(dims);
        public static implicit operator Shape((int, int) d) => new Shape(d.Item1, d.Item2);
        public static implicit operator Shape((int, int, int) d) => new Shape(d.Item1, d.Item2, d.Item3);
        public static implicit operator Shape((int, int, int, int) d) => new Shape(d.Item1, d.Item2, d.Item3, d.Item4);

        public override string ToString() => "(" + string.Join(", ", dims.Select(d => d < 0 ? "None" : d.ToString())) + ")";
    }

    /// <summary>
    /// The tensors a layer or model gives; used as a single tensor it is the first one.
    /// </summary>
    public class Tensors : List<Tensor>
    {
        public Tensors(params Tensor[] tensors) : base(tensors)
        {
        }

        public Tensors(IEnumerable<Tensor> tensors) : base(tensors)
        {
        }

        public Shape shape => this[0].shape;
        public TF_DataType dtype => this[0].dtype;
        public NDArray numpy() => this[0].numpy();

        public static implicit operator Tensors(Tensor tensor) => new Tensors(tensor);
        public static implicit operator Tensor(Tensors tensors) => tensors[0];
    }
}
