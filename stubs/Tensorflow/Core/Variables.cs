// Stand-in for TensorFlow.NET's variables (IVariableV1, ResourceVariable) and GradientTape.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Tensorflow.NumPy;

namespace Tensorflow
{
    public interface IVariableV1
    {
        string Name { get; }
        Shape shape { get; }
        NDArray numpy();
    }

    /// <summary>
    /// A tensor whose value can be replaced; updates swap Data for a new array, so values captured
    /// by recorded ops stay as they were in the forward pass.
    /// </summary>
    public class ResourceVariable : Tensor, IVariableV1
    {
        public string Name { get; }
        public bool trainable { get; }

        internal ResourceVariable(float[] data, int[] dims, string name, bool trainable = true)
            : base(data, dims)
        {
            Name = name;
            this.trainable = trainable;
        }

        public void assign(Tensor value)
        {
            Data = (float[])value.Data.Clone();
        }
    }

    public class GradientTape : IDisposable
    {
        class RefComparer : IEqualityComparer<Tensor>
        {
            public bool Equals(Tensor x, Tensor y) => ReferenceEquals(x, y);
            public int GetHashCode(Tensor t) => RuntimeHelpers.GetHashCode(t);
        }

        class Entry
        {
            public Tensor Output;
            public Tensor[] Inputs;
            public Func<float[], float[][]> Backward;
        }

        static readonly List<GradientTape> open = new List<GradientTape>();
        readonly HashSet<Tensor> tracked = new HashSet<Tensor>(new RefComparer());
        readonly List<Entry> records = new List<Entry>();
        readonly bool persistent;

        internal GradientTape(bool persistent)
        {
            this.persistent = persistent;
            open.Add(this);
        }

        bool Tracks(Tensor t) => (t is ResourceVariable v && v.trainable) || tracked.Contains(t);

        internal static void Record(Tensor output, Tensor[] inputs, Func<float[], float[][]> backward)
        {
            foreach (var tape in open)
            {
                if (inputs.Any(tape.Tracks))
                {
                    tape.tracked.Add(output);
                    tape.records.Add(new Entry { Output = output, Inputs = inputs, Backward = backward });
                }
            }
        }

        /// <summary>
        /// d(target)/d(variable) for each variable, in order, from the recorded forward values
        /// (null for a variable the target does not depend on).
        /// </summary>
        public Tensor[] gradient(Tensor target, IEnumerable<IVariableV1> sources)
        {
            var grads = new Dictionary<Tensor, float[]>(new RefComparer());
            grads[target] = Enumerable.Repeat(1f, target.Data.Length).ToArray();
            for (int r = records.Count - 1; r >= 0; r--)
            {
                var rec = records[r];
                if (!grads.TryGetValue(rec.Output, out var g))
                {
                    continue;
                }
                var inputGrads = rec.Backward(g);
                for (int i = 0; i < rec.Inputs.Length; i++)
                {
                    var input = rec.Inputs[i];
                    if (inputGrads[i] == null || !Tracks(input))
                    {
                        continue;
                    }
                    if (grads.TryGetValue(input, out var acc))
                    {
                        for (int k = 0; k < acc.Length; k++)
                        {
                            acc[k] += inputGrads[i][k];
                        }
                    }
                    else
                    {
                        grads[input] = (float[])inputGrads[i].Clone();
                    }
                }
            }
            // After a gradient call, a tape that is not persistent drops its records, so a later
            // gradient call on it returns null for every source other than the target, unlike
            // TensorFlow, which throws when a non-persistent tape is asked for gradients a second
            // time.
            if (!persistent)
            {
                records.Clear();
            }
            return sources.Select(s => grads.TryGetValue((Tensor)s, out var g) ? new Tensor(g, ((Tensor)s).Dims) : null).ToArray();
        }

        internal static void CloseAll()
        {
            open.Clear();
        }

        public void Dispose()
        {
            open.Remove(this);
        }
    }
}
