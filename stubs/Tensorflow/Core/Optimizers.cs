// Stand-in for TensorFlow.NET's Tensorflow.Keras.Optimizers: Adam, SGD and RMSprop updating
// variables from (gradient, variable) pairs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Tensorflow.Keras.Optimizers
{
    public interface IOptimizer
    {
        void apply_gradients(IEnumerable<(Tensor, ResourceVariable)> grads_and_vars);
    }

    /// <summary>
    /// Keeps per-variable slots and replaces each variable's values by the update's result; a
    /// null gradient (the loss does not depend on the variable) leaves the variable as it is.
    /// </summary>
    public abstract class OptimizerV2 : IOptimizer
    {
        class Slots
        {
            public int Step;
            public float[] M;
            public float[] V;
            public float[] VHat;
        }

        readonly ConditionalWeakTable<ResourceVariable, Slots> slots = new ConditionalWeakTable<ResourceVariable, Slots>();
        public string Name { get; protected set; }

        public void apply_gradients(IEnumerable<(Tensor, ResourceVariable)> grads_and_vars)
        {
            foreach (var (gradient, variable) in grads_and_vars)
            {
                if (gradient == null)
                {
                    continue;
                }
                var n = variable.Data.Length;
                var s = slots.GetValue(variable, v => new Slots { M = new float[n], V = new float[n], VHat = new float[n] });
                // The step for Adam's bias correction is counted per variable, and only when that
                // variable gets a gradient. Keras counts iterations once per apply_gradients call
                // for the whole optimizer. The two differ once a call skips a variable whose
                // gradient is null, since that variable's step then falls behind.
                s.Step++;
                var w = (float[])variable.Data.Clone();
                Update(w, gradient.Data, s.M, s.V, s.VHat, s.Step);
                variable.Data = w;
            }
        }

        /// <summary>
        /// Updates the copied weights w in place from gradient g and the variable's slots.
        /// </summary>
        protected abstract void Update(float[] w, float[] g, float[] m, float[] v, float[] vhat, int step);
    }

    public class Adam : OptimizerV2
    {
        readonly float lr, beta1, beta2, epsilon;
        readonly bool amsgrad;

        public Adam(float learning_rate = 0.001f, float beta_1 = 0.9f, float beta_2 = 0.999f, float epsilon = 1e-7f, bool amsgrad = false, string name = "Adam")
        {
            lr = learning_rate;
            beta1 = beta_1;
            beta2 = beta_2;
            this.epsilon = epsilon;
            this.amsgrad = amsgrad;
            Name = name;
        }

        protected override void Update(float[] w, float[] g, float[] m, float[] v, float[] vhat, int step)
        {
            var lrT = lr * Math.Sqrt(1 - Math.Pow(beta2, step)) / (1 - Math.Pow(beta1, step));
            for (int i = 0; i < w.Length; i++)
            {
                m[i] = beta1 * m[i] + (1 - beta1) * g[i];
                v[i] = beta2 * v[i] + (1 - beta2) * g[i] * g[i];
                vhat[i] = amsgrad ? Math.Max(vhat[i], v[i]) : v[i];
                w[i] -= (float)(lrT * m[i] / (Math.Sqrt(vhat[i]) + epsilon));
            }
        }
    }

    public class SGD : OptimizerV2
    {
        readonly float lr;

        public SGD(float learning_rate)
        {
            lr = learning_rate;
            Name = "SGD";
        }

        protected override void Update(float[] w, float[] g, float[] m, float[] v, float[] vhat, int step)
        {
            for (int i = 0; i < w.Length; i++)
            {
                w[i] -= lr * g[i];
            }
        }
    }

    public class RMSprop : OptimizerV2
    {
        const float Rho = 0.9f, Epsilon = 1e-7f;
        readonly float lr;

        public RMSprop(float learning_rate = 0.001f)
        {
            lr = learning_rate;
            Name = "RMSprop";
        }

        protected override void Update(float[] w, float[] g, float[] m, float[] v, float[] vhat, int step)
        {
            for (int i = 0; i < w.Length; i++)
            {
                v[i] = Rho * v[i] + (1 - Rho) * g[i] * g[i];
                w[i] -= (float)(lr * g[i] / (Math.Sqrt(v[i]) + Epsilon));
            }
        }
    }

    public class OptimizerApi
    {
        public IOptimizer Adam(float learning_rate = 0.001f, float beta_1 = 0.9f, float beta_2 = 0.999f, float epsilon = 1e-7f, bool amsgrad = false, string name = "Adam")
            => new Adam(learning_rate, beta_1, beta_2, epsilon, amsgrad, name);

        public IOptimizer SGD(float learning_rate) => new SGD(learning_rate);

        public IOptimizer RMSprop(float learning_rate = 0.001f) => new RMSprop(learning_rate);
    }
}
