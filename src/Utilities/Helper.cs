/*
 * Converts NumSharp arrays to lists of doubles or to a four-value TensorFlow.NET array, parsing
 * each element from its text form.
 */
using System.Collections.Generic;
using Tensorflow.NumPy;
using System.Runtime.CompilerServices;

namespace Pug.Utilities
{
    public class Helper
    {

        public static NDArray numSharpNDArray_to_sciSharpNDArray(global::NumSharp.NDArray numSharp_input)
        {
            var values = numSharpNDArray_to_list(numSharp_input);
            // Needs at least four input values. Any later values are dropped.
            return new NDArray(new float[] { (float)values[0], (float)values[1], (float)values[2], (float)values[3] });

        }

        public static List<double> numSharpNDArray_to_list(global::NumSharp.NDArray numSharp_input)
        {
            var output = new List<double>();
            for (int i = 0; i <= numSharp_input.size - 1; i++)
            {
                // Each element goes through its string form, so anything float.TryParse rejects
                // under the current culture becomes 0.
                double result = string_to_float(numSharp_input[i].ToString());
                output.Add(result);
            }
            return output;
        }

        public static float string_to_float(string value)
        {
            float result;
            if (float.TryParse(value, out result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses the same text-parse conversion as numSharpNDArray_to_list, but for a TensorFlow.NET
        /// array.
        /// </summary>
        private List<double> NDArray_to_list(NDArray array)
        {
            var output = new List<double>();
            for (int i = 0; i <= (int)array.size - 1; i++)
            {
                double result = string_to_float(array[i].ToString());
                output.Add(result);
            }
            return output;
        }

    }
}
