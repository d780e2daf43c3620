// Stand-in for TensorFlow.NET's Tensorflow.NumPy.np: array creation, random draws and the
// reductions the callers use, on NDArray.
using System;
using System.Linq;

namespace Tensorflow.NumPy
{
    public static class np
    {
        public const TF_DataType float32 = TF_DataType.TF_FLOAT;
        public const TF_DataType int32 = TF_DataType.TF_INT32;
        public const TF_DataType uint8 = TF_DataType.TF_UINT8;
        public const float inf = float.PositiveInfinity;

        public static NDArray array(float[] data) => new NDArray((float[])data.Clone());
        public static NDArray array(int[] data) => new NDArray(data.Select(v => (float)v).ToArray(), new[] { data.Length }, TF_DataType.TF_INT32);
        public static NDArray array(byte[] data) => new NDArray(data.Select(v => (float)v).ToArray(), new[] { data.Length }, TF_DataType.TF_UINT8);

        /// <summary>
        /// Index of the largest value of the flattened array (the first on ties).
        /// </summary>
        public static NDArray argmax(NDArray a)
        {
            var best = 0;
            for (int i = 1; i < a.Data.Length; i++)
            {
                if (a.Data[i] > a.Data[best])
                {
                    best = i;
                }
            }
            return new NDArray(new float[] { best }, new int[0], TF_DataType.TF_INT32);
        }

        /// <summary>
        /// Joins arrays of equal trailing shape along the first axis.
        /// </summary>
        public static NDArray concatenate(NDArray[] arrays)
        {
            // Only the first array's dims are copied and the other arrays' trailing dimensions are
            // never compared, so mismatched inputs are joined here without error, whereas
            // TensorFlow.NET's concatenate rejects them.
            var first = arrays[0].Dims;
            var dims = (int[])first.Clone();
            dims[0] = arrays.Sum(a => a.Dims[0]);
            return new NDArray(arrays.SelectMany(a => a.Data).ToArray(), dims, arrays[0].dtype);
        }

        public static NDArray mean(NDArray a) => new NDArray(new[] { a.Data.Average() }, new int[0], TF_DataType.TF_FLOAT);

        public static NDArray sum(NDArray a) => new NDArray(new[] { a.Data.Sum() }, new int[0], a.dtype);

        public static NDArray sqrt(NDArray a) => new NDArray(a.Data.Select(v => (float)Math.Sqrt(v)).ToArray(), a.Dims, TF_DataType.TF_FLOAT);

        public static class random
        {
            internal static Random Rng = new Random();

            /// <summary>
            /// Normal draws (Box-Muller) of the given mean and standard deviation.
            /// </summary>
            public static NDArray normal(float loc, float scale, Shape size)
            {
                var dims = size.dims.Select(d => (int)d).ToArray();
                var data = new float[Tensor.Prod(dims)];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = loc + scale * Gaussian();
                }
                return new NDArray(data, dims, TF_DataType.TF_FLOAT);
            }

            /// <summary>
            /// Integers drawn uniformly from [low, high).
            /// </summary>
            public static NDArray randint(int low, int high, Shape size, TF_DataType dtype = TF_DataType.TF_INT32)
            {
                var dims = size.dims.Select(d => (int)d).ToArray();
                var data = new float[Tensor.Prod(dims)];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = Rng.Next(low, high);
                }
                return new NDArray(data, dims, dtype);
            }

            internal static float Gaussian()
            {
                var u = 1.0 - Rng.NextDouble();
                return (float)(Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * Rng.NextDouble()));
            }
        }
    }
}
