// Stand-in for NumSharp's NDArray (NumSharp is served only for net8+): a one-dimensional array of
// doubles, or a scalar, with the members the project calls (size, indexing, enumeration).
using System.Collections;
using System.Globalization;

namespace NumSharp
{
    public class NDArray : IEnumerable
    {
        private readonly double[] data;
        private readonly bool scalar;

        internal NDArray(double[] values, bool isScalar = false)
        {
            data = values;
            scalar = isScalar;
        }

        /// <summary>Number of elements (1 for a scalar).</summary>
        public int size => data.Length;

        /// <summary>The element at index as a scalar array.</summary>
        public NDArray this[int index] => new NDArray(new[] { data[index] }, true);

        public static explicit operator double(NDArray array) => array.data[0];

        /// <summary>Enumerates the elements as boxed doubles.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var value in data)
            {
                yield return value;
            }
        }

        /// <summary>A scalar prints as its value, an array as [a, b, ...].</summary>
        public override string ToString()
        {
            if (scalar)
            {
                return data[0].ToString("R", CultureInfo.CurrentCulture);
            }
            var parts = new string[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                parts[i] = data[i].ToString("R", CultureInfo.CurrentCulture);
            }
            return "[" + string.Join(", ", parts) + "]";
        }
    }
}
