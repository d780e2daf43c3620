// Stand-in for TensorFlow.NET's keras.datasets (mnist, cifar10): nothing can be downloaded here,
// so load_data reads the files from the "datasets" folder under KERAS_HOME (default ~/.keras),
// where Keras keeps its downloads.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Tensorflow.NumPy;

namespace Tensorflow.Keras.Datasets
{
    /// <summary>
    /// Train and test pairs (images, labels): var ((x_train, y_train), (x_test, y_test)) = ...
    /// </summary>
    public class DatasetPass
    {
        public (NDArray, NDArray) Train;
        public (NDArray, NDArray) Test;

        public void Deconstruct(out (NDArray, NDArray) train, out (NDArray, NDArray) test)
        {
            train = Train;
            test = Test;
        }
    }

    public class DatasetsApi
    {
        public Mnist mnist { get; } = new Mnist();
        public Cifar10 cifar10 { get; } = new Cifar10();

        /// <summary>
        /// The path of a file in the datasets folder; a missing file gives an exception naming it
        /// and the setting.
        /// </summary>
        internal static string Find(string name)
        {
            var home = Environment.GetEnvironmentVariable("KERAS_HOME");
            if (string.IsNullOrEmpty(home))
            {
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".keras");
            }
            var path = Path.Combine(home, "datasets", name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"{path} not found: keras.datasets reads its files from the \"datasets\" folder under KERAS_HOME (default ~/.keras), and nothing is downloaded.", path);
            }
            return path;
        }

        internal static NDArray Bytes(byte[] data, params int[] dims) => new NDArray(data.Select(b => (float)b).ToArray(), dims, TF_DataType.TF_UINT8);
    }

    public class Mnist
    {
        /// <summary>
        /// mnist.npz: x_train, y_train, x_test, y_test as uint8 .npy arrays in a zip.
        /// </summary>
        public DatasetPass load_data()
        {
            var path = DatasetsApi.Find("mnist.npz");
            using (var zip = new ZipArchive(File.OpenRead(path)))
            {
                Func<string, NDArray> read = name =>
                {
                    var entry = zip.GetEntry(name + ".npy") ?? throw new InvalidDataException($"{path} has no {name}.npy.");
                    using (var stream = entry.Open())
                    {
                        return Npy(new BinaryReader(stream));
                    }
                };
                return new DatasetPass { Train = (read("x_train"), read("y_train")), Test = (read("x_test"), read("y_test")) };
            }
        }

        /// <summary>
        /// A uint8 .npy array: magic, version, header length (2 bytes in version 1, 4 after), a
        /// header holding 'shape': (...), then the values.
        /// </summary>
        static NDArray Npy(BinaryReader reader)
        {
            reader.ReadBytes(6);
            var major = reader.ReadByte();
            reader.ReadByte();
            var headerLength = major == 1 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
            var header = Encoding.ASCII.GetString(reader.ReadBytes(headerLength));
            var shape = Regex.Match(header, @"'shape':\s*\(([^)]*)\)").Groups[1].Value;
            var dims = shape.Split(',').Where(s => s.Trim() != "").Select(s => int.Parse(s.Trim())).ToArray();
            return DatasetsApi.Bytes(reader.ReadBytes(Tensor.Prod(dims)), dims);
        }
    }

    public class Cifar10
    {
        const int Record = 1 + 3072;

        /// <summary>
        /// cifar-10-batches-bin/data_batch_1.bin to data_batch_5.bin (train) and test_batch.bin:
        /// records of a label byte and 3072 channel-major pixel bytes, given channels-last
        /// (N, 32, 32, 3) with labels (N, 1).
        /// </summary>
        public DatasetPass load_data()
        {
            var train = Enumerable.Range(1, 5).Select(i => $"data_batch_{i}.bin").ToArray();
            return new DatasetPass { Train = Read(train), Test = Read("test_batch.bin") };
        }

        static (NDArray, NDArray) Read(params string[] names)
        {
            var bytes = names.SelectMany(name => File.ReadAllBytes(DatasetsApi.Find(Path.Combine("cifar-10-batches-bin", name)))).ToArray();
            var n = bytes.Length / Record;
            var images = new byte[n * 3072];
            var labels = new byte[n];
            for (int r = 0; r < n; r++)
            {
                labels[r] = bytes[r * Record];
                for (int c = 0; c < 3; c++)
                {
                    for (int p = 0; p < 1024; p++)
                    {
                        images[(r * 1024 + p) * 3 + c] = bytes[r * Record + 1 + c * 1024 + p];
                    }
                }
            }
            return (DatasetsApi.Bytes(images, n, 32, 32, 3), DatasetsApi.Bytes(labels, n, 1));
        }
    }
}
