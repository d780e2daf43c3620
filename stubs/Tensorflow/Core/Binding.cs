// Stand-in for TensorFlow.NET's Tensorflow.Binding (tf, print, zip, tf_output_redirect) and the
// tf ops the callers use, computed eagerly; the other helpers' tf members go in partial class
// tensorflow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tensorflow
{
    public static partial class Binding
    {
        public static readonly tensorflow tf = new tensorflow();

        /// <summary>
        /// Where print writes; when null, the Console (so a Console.SetOut redirection catches it).
        /// </summary>
        public static TextWriter tf_output_redirect;

        public static void print(object obj)
        {
            (tf_output_redirect ?? Console.Out).WriteLine(obj?.ToString());
        }

        public static IEnumerable<(T1, T2)> zip<T1, T2>(IEnumerable<T1> first, IEnumerable<T2> second)
        {
            return first.Zip(second, (a, b) => (a, b));
        }
    }

    public class Context
    {
        /// <summary>
        /// Starts a fresh eager context: tapes still open stop recording.
        /// </summary>
        public void reset_context()
        {
            GradientTape.CloseAll();
        }
    }

    public partial class tensorflow
    {
        public Context Context { get; } = new Context();

        /// <summary>
        /// Ops here always run eagerly, so there is nothing to switch on.
        /// </summary>
        public void enable_eager_execution()
        {
        }

        /// <summary>
        /// Eager variables hold their initial values from creation, so this has nothing to run.
        /// </summary>
        public void global_variables_initializer()
        {
        }

        public GradientTape GradientTape(bool persistent = false) => new GradientTape(persistent);

        public Tensor reduce_sum(Tensor x)
        {
            var n = x.Data.Length;
            return Tensor.Op(new[] { x.Data.Sum() }, new int[0], new[] { x },
                g => new[] { Enumerable.Repeat(g[0], n).ToArray() });
        }

        public Tensor reduce_mean(Tensor x)
        {
            var n = x.Data.Length;
            return Tensor.Op(new[] { x.Data.Sum() / n }, new int[0], new[] { x },
                g => new[] { Enumerable.Repeat(g[0] / n, n).ToArray() });
        }

        public Tensor reduce_prod(Tensor x)
        {
            var xd = x.Data;
            var n = xd.Length;
            // prefix[i] * suffix[i + 1] is the product of all values but the i-th.
            var prefix = new float[n + 1];
            var suffix = new float[n + 1];
            prefix[0] = suffix[n] = 1;
            for (int i = 0; i < n; i++)
            {
                prefix[i + 1] = prefix[i] * xd[i];
                suffix[n - 1 - i] = suffix[n - i] * xd[n - 1 - i];
            }
            var result = Tensor.Op(new[] { prefix[n] }, new int[0], new[] { x },
                g => new[] { Enumerable.Range(0, n).Select(i => g[0] * prefix[i] * suffix[i + 1]).ToArray() });
            result.dtype = x.dtype;
            return result;
        }

        public Tensor shape(Tensor x, TF_DataType out_type = TF_DataType.TF_INT32)
        {
            return new Tensor(x.Dims.Select(d => (float)d).ToArray(), new[] { x.Dims.Length }, out_type);
        }

        public Tensor cast(Tensor x, TF_DataType dtype)
        {
            var toInt = dtype == TF_DataType.TF_INT32 || dtype == TF_DataType.TF_UINT8;
            var data = x.Data.Select(v => toInt ? (float)Math.Truncate(v) : v).ToArray();
            var result = Tensor.Op(data, x.Dims, new[] { x }, g => new[] { toInt ? null : g });
            result.dtype = dtype;
            return result;
        }

        public Tensor clip_by_value(Tensor x, float clip_value_min, float clip_value_max)
        {
            return Tensor.Unary(x, v => Math.Min(Math.Max(v, clip_value_min), clip_value_max),
                (v, o) => v >= clip_value_min && v <= clip_value_max ? 1 : 0);
        }

        public Tensor log(Tensor x) => Tensor.Unary(x, v => (float)Math.Log(v), (v, o) => 1 / v);

        public Tensor ones_like(Tensor x, TF_DataType dtype = TF_DataType.DtInvalid) => Filled(x, 1, dtype);

        public Tensor zeros_like(Tensor x, TF_DataType dtype = TF_DataType.DtInvalid) => Filled(x, 0, dtype);

        static Tensor Filled(Tensor x, float value, TF_DataType dtype)
        {
            return new Tensor(Enumerable.Repeat(value, x.Data.Length).ToArray(), x.Dims,
                dtype == TF_DataType.DtInvalid ? x.dtype : dtype);
        }
    }
}
