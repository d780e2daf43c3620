using System;
using System.Collections.Generic;
using System.Linq;
using Tensorflow;
using Tensorflow.NumPy;
using Pug.Utilities;
using static Tensorflow.KerasApi;

namespace Pug.Neural_Networks
{
    /// <summary>
    /// A batch of samples of one shape. Shape has no batch dimension; Array is shaped BatchDim
    /// then Shape. Type is typeof(float), or typeof(byte) for the data sets' images and labels.
    /// </summary>
    public class Tensor : IGrassPug
    {
        public NDArray Array { get; set; }
        public List<int> Shape { get; set; }
        public int BatchDim { get; set; }
        public Type Type { get; set; }

        /// <summary>
        /// values.Count is a whole multiple of the shape's size, and that multiple is the batch:
        /// 12 values of shape 2,3 give a batch of 2.
        /// </summary>
        public Tensor(List<float> values, List<int> shape)
        {
            Shape = new List<int>(shape);
            BatchDim = values.Count / GetSize();
            Array = np.array(values.ToArray()).reshape(new[] { BatchDim }.Concat(Shape).ToArray());
            Type = typeof(float);
        }

        /// <summary>
        /// Shares the other's Array, which no Tensor changes in place; Reshape gives the copy a
        /// new one.
        /// </summary>
        public Tensor(Tensor other)
        {
            Array = other.Array;
            Shape = new List<int>(other.Shape);
            BatchDim = other.BatchDim;
            Type = other.Type;
        }

        /// <summary>
        /// The first dimension is the batch. A one-dimensional array, such as a list of labels,
        /// gives samples of shape 1.
        /// </summary>
        public Tensor(NDArray array)
        {
            var dims = array.shape.dims.Select(x => (int)x).ToList();
            BatchDim = dims[0];
            Shape = dims.Count == 1 ? new List<int> { 1 } : dims.Skip(1).ToList();
            Array = dims.Count == 1 ? array.reshape((BatchDim, 1)) : array;
            Type = array.dtype == TF_DataType.TF_UINT8 ? typeof(byte) : typeof(float);
        }

        /// <summary>
        /// The number of values of one sample.
        /// </summary>
        public int GetSize()
        {
            return Shape.Aggregate(1, (a, x) => a * x);
        }

        /// <summary>
        /// Gives every sample the new shape, which must hold as many values; the batch is kept.
        /// </summary>
        public void Reshape(List<int> shape)
        {
            int size = shape.Aggregate(1, (a, x) => a * x);
            if (size != GetSize())
                throw new ArgumentException("Shape " + string.Join(",", shape) + " holds " + size + " values, a sample of the tensor holds " + GetSize() + ".");

            Shape = new List<int>(shape);
            Array = Array.reshape(new[] { BatchDim }.Concat(Shape).ToArray());
        }

        /// <summary>
        /// x_train, y_train, x_test, y_test of keras.datasets.mnist: 28x28 images and their
        /// labels, as bytes.
        /// </summary>
        public static Tensor[] GetMNIST()
        {
            var ((x_train, y_train), (x_test, y_test)) = keras.datasets.mnist.load_data();
            return new Tensor[] { new Tensor(x_train), new Tensor(y_train), new Tensor(x_test), new Tensor(y_test) };
        }

        /// <summary>
        /// x_train, y_train, x_test, y_test of keras.datasets.cifar10: 32x32x3 images and their
        /// labels, as bytes.
        /// </summary>
        public static Tensor[] GetCifar10()
        {
            var ((x_train, y_train), (x_test, y_test)) = keras.datasets.cifar10.load_data();
            return new Tensor[] { new Tensor(x_train), new Tensor(y_train), new Tensor(x_test), new Tensor(y_test) };
        }

        public override string ToString()
        {
            return "Tensor->Shape:" + string.Join(",", Shape) + ";Batch:" + BatchDim;
        }
    }
}
