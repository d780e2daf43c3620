// Stand-in for TensorFlow.NET's Tensorflow.Keras.Losses: the loss functions the agents compile
// models with, as differentiable ops giving the mean loss over a batch.
using System;
using System.Linq;
using static Tensorflow.Binding;

namespace Tensorflow.Keras.Losses
{
    public interface ILossFunc
    {
        string Name { get; }

        /// <summary>
        /// The mean loss over the batch as a scalar tensor, differentiable in y_pred.
        /// </summary>
        Tensor Call(Tensor y_true, Tensor y_pred);
    }

    public class MeanSquaredError : ILossFunc
    {
        public string Name => "mean_squared_error";

        public Tensor Call(Tensor y_true, Tensor y_pred)
        {
            // Targets with the prediction's size but another shape, e.g. (N) for (N, 1), line up
            // value for value.
            if (y_true.Data.Length == y_pred.Data.Length)
            {
                y_true = new Tensor(y_true.Data, y_pred.Dims, y_true.dtype);
            }
            var diff = y_pred - y_true;
            return tf.reduce_mean(diff * diff);
        }
    }

    /// <summary>
    /// Cross-entropy of integer class labels against class probabilities (a softmax output),
    /// the probabilities clipped to [1e-7, 1 - 1e-7].
    /// </summary>
    public class SparseCategoricalCrossentropy : ILossFunc
    {
        const float Epsilon = 1e-7f;

        public string Name => "sparse_categorical_crossentropy";

        public Tensor Call(Tensor y_true, Tensor y_pred)
        {
            var classes = y_pred.Dims[y_pred.Dims.Length - 1];
            var n = y_pred.Data.Length / classes;
            var p = y_pred.Data;
            var labels = y_true.Data.Select(v => (int)v).ToArray();
            var loss = 0.0;
            for (int i = 0; i < n; i++)
            {
                loss -= Math.Log(Math.Min(Math.Max(p[i * classes + labels[i]], Epsilon), 1 - Epsilon));
            }
            return Tensor.Op(new[] { (float)(loss / n) }, new int[0], new[] { y_true, y_pred }, g =>
            {
                var gp = new float[p.Length];
                for (int i = 0; i < n; i++)
                {
                    var k = i * classes + labels[i];
                    if (p[k] > Epsilon && p[k] < 1 - Epsilon)
                    {
                        gp[k] = -g[0] / (n * p[k]);
                    }
                }
                return new[] { null, gp };
            });
        }
    }

    public class LossesApi
    {
        public ILossFunc MeanSquaredError() => new MeanSquaredError();

        public ILossFunc SparseCategoricalCrossentropy() => new SparseCategoricalCrossentropy();
    }
}
