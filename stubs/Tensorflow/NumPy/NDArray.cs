// Stand-in for TensorFlow.NET's Tensorflow.NumPy.NDArray: a Tensor holding concrete float32,
// int32 or uint8 values (all kept exactly in a float array) with numpy-style access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tensorflow.NumPy
{
    public class NDArray : Tensor, IEnumerable<NDArray>
    {
        public NDArray(float[] values)
            : base(values, new[] { values.Length })
        {
        }

        internal NDArray(float[] data, int[] dims, TF_DataType dtype)
            : base(data, dims, dtype)
        {
        }

        internal static NDArray From(Tensor t) => new NDArray(t.Data, t.Dims, t.dtype);

        int RowSize => Dims.Length == 0 ? 1 : Data.Length / Math.Max(Dims[0], 1);

        int[] RowDims => Dims.Skip(1).ToArray();

        /// <summary>
        /// Row index along the first axis (an element, as a 0-d array, for a 1-D array).
        /// </summary>
        public NDArray this[int index]
        {
            get
            {
                var n = RowSize;
                var row = new float[n];
                Array.Copy(Data, index * n, row, 0, n);
                return new NDArray(row, RowDims, dtype);
            }
            set
            {
                var n = RowSize;
                var v = value.Data;
                for (int i = 0; i < n; i++)
                {
                    Data[index * n + i] = v[v.Length == 1 ? 0 : i];
                }
            }
        }

        /// <summary>
        /// The rows picked by an integer array, in its order.
        /// </summary>
        public NDArray this[NDArray indices]
        {
            get
            {
                var n = RowSize;
                var data = new float[indices.Data.Length * n];
                for (int k = 0; k < indices.Data.Length; k++)
                {
                    Array.Copy(Data, (int)indices.Data[k] * n, data, k * n, n);
                }
                return new NDArray(data, indices.Dims.Concat(RowDims).ToArray(), dtype);
            }
        }

        public IEnumerator<NDArray> GetEnumerator()
        {
            var count = Dims.Length == 0 ? 1 : Dims[0];
            for (int i = 0; i < count; i++)
            {
                yield return Dims.Length == 0 ? this : this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Arrays are equal when their shapes and values are, so rows compare by value.
        /// </summary>
        public override bool Equals(object obj) => obj is NDArray a && a.Dims.SequenceEqual(Dims) && a.Data.SequenceEqual(Data);

        public override int GetHashCode() => Data.Length * 31 + Dims.Length;

        /// <summary>
        /// Same values in a new shape; one dimension may be -1 and is then inferred.
        /// </summary>
        public NDArray reshape(Shape shape)
        {
            var dims = shape.dims.Select(d => (int)d).ToArray();
            var known = dims.Where(d => d != -1).Aggregate(1, (p, d) => p * d);
            dims = dims.Select(d => d == -1 ? Data.Length / known : d).ToArray();
            if (Prod(dims) != Data.Length)
            {
                throw new ArgumentException($"cannot reshape array of size {Data.Length} into shape {shape}");
            }
            return new NDArray(Data, dims, dtype);
        }

        public NDArray astype(TF_DataType type)
        {
            var data = type == TF_DataType.TF_FLOAT ? (float[])Data.Clone() : Data.Select(v => (float)Math.Truncate(v)).ToArray();
            if (type == TF_DataType.TF_UINT8)
            {
                data = data.Select(v => (float)(byte)(int)v).ToArray();
            }
            return new NDArray(data, Dims, type);
        }

        public Array ToMultiDimArray<T>()
        {
            var result = Array.CreateInstance(typeof(T), Dims.Length == 0 ? new[] { 1 } : Dims);
            var idx = new int[result.Rank];
            for (int f = 0; f < Data.Length; f++)
            {
                result.SetValue(Convert.ChangeType(Data[f], typeof(T)), idx);
                for (int i = idx.Length - 1; i >= 0 && ++idx[i] == result.GetLength(i); i--)
                {
                    idx[i] = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// The values' bytes as stored for the dtype: one a value for uint8, four for int32/float32.
        /// </summary>
        public byte[] ToByteArray()
        {
            switch (dtype)
            {
                case TF_DataType.TF_UINT8:
                    return Data.Select(v => (byte)v).ToArray();
                case TF_DataType.TF_INT32:
                    return Data.SelectMany(v => BitConverter.GetBytes((int)v)).ToArray();
                default:
                    return Data.SelectMany(BitConverter.GetBytes).ToArray();
            }
        }

        public static implicit operator NDArray(float[] values) => new NDArray(values);
        public static implicit operator NDArray(float value) => new NDArray(new[] { value }, new int[0], TF_DataType.TF_FLOAT);
        public static explicit operator float(NDArray a) => a.Single();
        public static explicit operator int(NDArray a) => (int)a.Single();

        float Single()
        {
            if (Data.Length != 1)
            {
                throw new InvalidCastException($"Only a one-element array converts to a number, not shape {shape}.");
            }
            return Data[0];
        }

        public static NDArray operator +(NDArray a, NDArray b) => From(Add(a, b));
        public static NDArray operator +(NDArray a, float b) => From(Add(a, Scalar(b)));
        public static NDArray operator +(float a, NDArray b) => From(Add(Scalar(a), b));
        public static NDArray operator -(NDArray a, NDArray b) => From(Sub(a, b));
        public static NDArray operator -(NDArray a, float b) => From(Sub(a, Scalar(b)));
        public static NDArray operator -(float a, NDArray b) => From(Sub(Scalar(a), b));
        public static NDArray operator *(NDArray a, NDArray b) => From(Mul(a, b));
        public static NDArray operator *(NDArray a, float b) => From(Mul(a, Scalar(b)));
        public static NDArray operator *(float a, NDArray b) => From(Mul(Scalar(a), b));
        public static NDArray operator /(NDArray a, NDArray b) => From(Div(a, b));
        public static NDArray operator /(NDArray a, float b) => From(Div(a, Scalar(b)));
        public static NDArray operator /(float a, NDArray b) => From(Div(Scalar(a), b));
        public static NDArray operator -(NDArray a) => From(-(Tensor)a);

        public override string ToString()
        {
            var sb = new StringBuilder();
            Format(sb, 0, 0);
            return sb.ToString();
        }

        void Format(StringBuilder sb, int axis, int offset)
        {
            if (axis == Dims.Length)
            {
                sb.Append(dtype == TF_DataType.TF_FLOAT ? Data[offset].ToString() : ((int)Data[offset]).ToString());
                return;
            }
            var stride = Dims.Skip(axis + 1).Aggregate(1, (p, d) => p * d);
            sb.Append('[');
            for (int i = 0; i < Dims[axis]; i++)
            {
                sb.Append(i > 0 ? ", " : "");
                Format(sb, axis + 1, offset + i * stride);
            }
            sb.Append(']');
        }
    }
}
