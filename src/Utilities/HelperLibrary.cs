
/*
 * Extension methods for moving values between NumSharp and TensorFlow.NET arrays, drawing a random
 * index from a probability vector, computing a population standard deviation, and listing enum
 * member names. Every array conversion narrows values to float, so double inputs lose precision.
 * ToNDArray is the one that stacks several arrays into rows of a two-dimensional result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Tensorflow;
using Tensorflow.NumPy;
using static Tensorflow.Binding;

namespace Pug.Utilities
{
    /// <summary>
    /// Helper class that is used for conversion between tensorflow.numpy and NumSharp NDArray
    /// </summary>
    public static class HelperLibrary
    {
        // One generator for every draw, so calls in quick succession do not share a clock seed.
        static readonly Random random = new Random();

        /// <summary>
        /// Convertes NumSharp.NDArray to Tensorflow.NumPy.NDArray
        /// </summary>
        public static NDArray ToTFNDArray(this global::NumSharp.NDArray array)
        {
            var data = new float[array.size];
            var i = 0;
            foreach (double value in array)
            {
                // Each enumerated value is narrowed to float in enumeration order.
                data[i] = (float)value;
                i++;
            }
            return np.array(data);
        }
        /// <summary>
        /// Convertes Tensorflow.NumPy.NDArray to NumSharp.NDArray 
        /// </summary>
        public static global::NumSharp.NDArray ToNSNDArray(this NDArray array)
        {
            var data = new float[array.size];
            var i = 0;
            foreach (NDArray value in array)
            {
                data[i] = (float)value;
                i++;
            }
            return global::NumSharp.np.array(data);
        }
        /// <summary>
        /// Converts a collection of NDArrays into one two-dimensional NDArray
        /// </summary>
        public static NDArray ToNDArray(this IEnumerable<NDArray> arrays)
        {

            var output_list = new List<float>();
            var i = 0;
            foreach (var input in arrays)
            {
                foreach (NDArray value in input)
                {
                    
                    output_list.Add((float)value);
                }
                i++;
            }
            // Rows are the input arrays and columns are the per-array count, so three arrays of
            // four values give shape (3, 4). An empty sequence leaves i at 0, and the integer
            // division then throws.
            return np.array(output_list.ToArray()).reshape((i, output_list.Count / i));
        }
        /// <summary>
        /// obtains the maximum value of a Tndarray
        /// </summary>
        public static float Max(this NDArray ndarray)
        {
            // Starts at negative infinity, so an empty array returns negative infinity.
            var max = (float)-np.inf;

            foreach(float value in ndarray)
            {
                if(value > max)
                {
                    max = value;
                }
            }

            return max;
        }
        /// <summary>
        /// Picks an index at random according to the given probability distribution
        /// </summary>
        public static int Choice(this NDArray distribution)
        {
            // Builds running totals, so [0.2, 0.5, 0.3] gives [0.2, 0.7, 1.0].
            float cumulativeValue = 0;
            var size = (int)distribution.size;
            float[] cumulativeDistribution = new float[size];

            for (int i = 0; i < size; i++)
            {

                cumulativeValue += (float)distribution[i];
                cumulativeDistribution[i] = cumulativeValue;
            }
            int output = 0;
            double randomValue = random.NextDouble();

            // Returns the first index whose running total exceeds the draw. The last index is
            // never tested, so it takes every draw past the earlier totals. With the totals above,
            // a draw of 0.65 gives 1 and 0.9 gives 2.
            for (int i = 0; i < size -1; i++)
            {
                if (randomValue < cumulativeDistribution[i])
                {
                    break;
                }
                output+=1;

            }
            return output;
        }

        /// <summary>
        /// Calculates the Standard deviation of an NDArray
        /// </summary>
        public static NDArray StandardDeviation( this NDArray arr)
        {
            var mean = np.mean(arr);

            // Divides by n, not n - 1. For example, [1, 3] has mean 2 and squared deviations
            // summing to 2, giving sqrt(2 / 2) = 1.
            return np.sqrt(np.sum((arr - mean) * (arr - mean))/ (float)arr.size);
        }

        /// <summary>
        /// Applies the same population formula, computed in double, and returns it as a one-element
        /// array.
        /// </summary>
        public static NDArray StandardDeviation(this float[] arr)
        {

            double average = arr.Average();

            float deviation = (float)Math.Sqrt(arr.Select(val => (val - average) * (val - average)).Sum() / arr.Length);
      
            return np.array(new float[] { deviation });
        }

        public static IEnumerable<string> GetEnumerable(Type type)
        {
            List<string> Result = new List<string>();
            foreach (var value in Enum.GetValues(type))
            {
                Result.Add(value.ToString());
            }
            return Result;
        }

        public static string DescriptionTypes(Type type)
        {
            // Joins the names as "Name: A, B." by cutting the last ", ". An enum with no members
            // gives "Name.".
            var desc = type.Name + ": ";
            {
                foreach (var value in GetEnumerable(type))
                {
                    desc = desc + value.ToString() + ", ";
                }
            }
            desc = desc.Substring(0, desc.Length - 2) + ".";
            return desc;
        }

        /// <summary>
        /// Returns the same names as GetEnumerable, as a List.
        /// </summary>
        public static List<string> ListTypes( Type type)
        {
            var Result = new List<string>();
            {
                foreach(var value in GetEnumerable(type))
                {
                    Result.Add(value.ToString());
                }
            }
            return Result;
        }
    }
}
