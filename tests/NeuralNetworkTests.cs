/*
 * Builds Pug layer chains, Keras models and tensors by solving Grasshopper components in turn,
 * each wired to outputs of components already solved. It checks layer names, Keras output shapes,
 * initial weights, tensor arithmetic and reshaping, and the warnings for unusable inputs. Layer
 * solves a Layer_GUI in a named unit; Model turns the last layer into an ANN through
 * CreateModel2_GUI and calls CreateModel before the Keras model is read. One test writes tiny
 * MNIST and CIFAR-10 files under a temporary KERAS_HOME, restores the variable afterwards, and
 * reads the files back through the loader components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Pug.GUI;
using Pug.Neural_Networks;
using Tensorflow.NumPy;
using Xunit;

namespace Pug.Tests
{
    /// <summary>
    /// Keras Layer units, Keras Model, the tensor components and the data sets, solved whole.
    /// </summary>
    public class NeuralNetworkTests
    {
        // Inputs as name, value pairs: a component is wired from its output 0, an array is a list.
        static GH_Component Solve<T>(string unit, params object[] inputs) where T : GH_Component, new()
        {
            // Inputs come in name, value pairs, so an odd count fails on inputs[i + 1]; a name may
            // also be an input index.
            var component = Host.Place<T>(unit);
            for (int i = 0; i < inputs.Length; i += 2)
            {
                if (inputs[i + 1] is GH_Component source)
                    Host.Wire(component, inputs[i], source, 0);
                else
                    Host.Set(component, inputs[i], inputs[i + 1] is Array list ? list.Cast<object>().ToArray() : new[] { inputs[i + 1] });
            }
            component.ComputeData();
            return component;
        }

        static GH_Component Layer(string unit, params object[] inputs) => Solve<Layer_GUI>(unit, inputs);

        static ANN Model(GH_Component output)
        {
            var ann = (ANN)Host.Out(Solve<CreateModel2_GUI>(null, "Layer", output, "Name", "net"), 0).Single();
            // CreateModel builds the Keras model from the ANN's layers; Model and
            // TrainableVariables are read only after it.
            ann.CreateModel(ann.Name);
            return ann;
        }

        [Fact]
        public void KerasModelMakesAnAnnFromALayerChain()
        {
            var input = Layer("Input Layer", "Shape", 4);
            var hidden = Layer("Dense Layer", "Parent", input, "Size", 8, "Activator", (int)ActivationType.ReLu);
            var output = Layer("Dense Layer", "Parent", hidden, "Size", 3, "Activator", (int)ActivationType.Softmax);
            var model = Solve<CreateModel2_GUI>(null, "Layer", output, "Name", "net");
            Assert.Empty(Host.Problems(model));
            var ann = (ANN)Host.Out(model, 0).Single();
            // The ANN keeps one entry per layer in chain order, input first.
            Assert.Equal(new[] { "Input", "Dense", "Dense" }, ann.Layers.Select(l => l.Name));

            ann.CreateModel(ann.Name);
            Assert.Equal("ANN->Layers:input_1:4,dense_1:8,dense_2:3", ann.ToString());
            // Eight values reshape to two samples of four; with softmax each row of three outputs
            // sums to 1 within five decimals.
            NDArray y = ann.Model.predict(np.array(new float[] { 1, -2, 3, 0.5f, -1, 0, 2, 4 }).reshape((2, 4))).numpy();
            Assert.Equal(1, y[0].ToArray<float>().Sum(), 5);
            Assert.Equal(1, y[1].ToArray<float>().Sum(), 5);
        }

        [Fact]
        public void ModelFromAllElevenLayerKindsHasTheExpectedShapes()
        {
            var input = Layer("Input Layer", "Shape", new[] { 28, 28, 1 });
            // A 3x3 Conv2D without padding takes 28 to 26 (28 - 3 + 1) with 4 filters; the 2x2
            // pool with stride 2 halves that to 13.
            var conv = Layer("Conv2D Layer", "Parent", input, "Filters", 4, "Kernel", new[] { 3, 3 }, "Activator", 1);
            var pool = Layer("MaxPooling2D Layer", "Parent", conv, "Pool size", new[] { 2, 2 }, "Stride", new[] { 2, 2 });
            var norm = Layer("Batch Normalization Layer", "Parent", pool);
            var leaky = Layer("LeakyReLU Layer", "Parent", norm);
            var dropout = Layer("Dropout Layer", "Parent", leaky);
            // Flatten gives 13 * 13 * 4 = 676 values, and Dense size 98 equals 7 * 7 * 2 for the
            // reshape.
            var flatten = Layer("Flatten Layer", "Parent", dropout);
            var dense = Layer("Dense Layer", "Parent", flatten, "Size", 98);
            var reshape = Layer("Reshape Layer", "Parent", dense, "Shape", new[] { 7, 7, 2 });
            // The stride-2 transpose with padding 1 doubles 7 to 14 with 3 filters, and upsampling
            // doubles again to 28.
            var transpose = Layer("Conv2DTranspose Layer", "Parent", reshape, "Filters", 3, "Kernel", new[] { 3, 3 }, "Stride", new[] { 2, 2 }, "Padding", 1);
            var up = Layer("UpSampling2D Layer", "Parent", transpose);

            var ann = Model(up);
            Assert.Equal(new[] { "(None, 28, 28, 1)", "(None, 26, 26, 4)", "(None, 13, 13, 4)", "(None, 13, 13, 4)", "(None, 13, 13, 4)",
                "(None, 13, 13, 4)", "(None, 676)", "(None, 98)", "(None, 7, 7, 2)", "(None, 14, 14, 3)", "(None, 28, 28, 3)" },
                ann.Model.Layers.Select(l => l.InboundNodes[0].Outputs.shape.ToString()));
            // GenerateName counts per kind, so names are unique.
            Assert.Equal(11, ann.Model.Layers.Select(l => l.Name).Distinct().Count());
            // Rate, alpha and momentum were not set, so these are the layers' defaults.
            Assert.Equal(0.5f, ((DropuotLayer)ann.Layers[5]).Rate);
            Assert.Equal(0.3f, ((LeakyReLULayer)ann.Layers[4]).Alpha);
            Assert.Equal(0.99f, ((BatchNormalizationLayer)ann.Layers[3]).Momentum);
        }

        [Fact]
        public void TensorGoesThroughOperationsReshapeAndDeconstruct()
        {
            // Values 1 to 12 in shape 2, 3 make a batch of two samples.
            var values = Enumerable.Range(1, 12).Select(v => (double)v).ToArray();
            var tensor = Solve<TensorConstruct_GUI>(null, "Values", values, "Shape", new[] { 2, 3 });
            var times = Solve<TensorOperations_GUI>("Tensor Multiplication", "Tensor", tensor, "Values", 10);
            var minus = Solve<TensorOperations_GUI>("Tensor Substraction", "Tensor", times, "Values", 4);
            var plus = Solve<TensorOperations_GUI>("Tensor Addition", "Tensor", minus, "Values", 1);
            // The chain computes ((10v - 4) + 1) / 2 = (10v - 3) / 2, so v = 1 gives 3.5 and v =
            // 12 gives 58.5.
            var half = Solve<TensorOperations_GUI>("Tensor Division", "Tensor", plus, "Values", 2);
            var reshaped = Solve<TensorReshape_GUI>(null, "Tensor", half, "Shape", new[] { 3, 2 });

            var whole = Solve<TensorDeconstruct_GUI>(null, "Tensor", reshaped);
            Assert.Equal(values.Select(v => (10 * v - 3) / 2), Host.Out(whole, 0).Cast<double>());
            // Output 0 is a tree with one branch per sample; output 1 is the sample shape, output
            // 2 the batch count.
            Assert.Equal(2, whole.Params.Output[0].VolatileData.Paths.Count);
            Assert.Equal(new object[] { 3, 2 }, Host.Out(whole, 1));
            Assert.Equal(new object[] { 2 }, Host.Out(whole, 2));
            // Batch 1 picks the second sample, the values from 7 to 12.
            var second = Solve<TensorDeconstruct_GUI>(null, "Tensor", reshaped, "Batch", 1);
            Assert.Equal(values.Skip(6).Select(v => (10 * v - 3) / 2), Host.Out(second, 0).Cast<double>());

            // The inputs are left unchanged.
            var original = Solve<TensorDeconstruct_GUI>(null, "Tensor", tensor);
            Assert.Equal(values, Host.Out(original, 0).Cast<double>());
            Assert.Equal(new object[] { 2, 3 }, Host.Out(original, 1));
        }

        /// <summary>
        /// Writes a NumPy .npy file, format version 1.0, of unsigned bytes: the magic string, two
        /// version bytes, a two-byte little-endian header length, the header dictionary, then the
        /// raw data.
        /// </summary>
        static byte[] Npy(byte[] data, params int[] shape)
        {
            // A one-dimensional shape needs a trailing comma, (2,), to be a Python tuple.
            string header = "{'descr': '|u1', 'fortran_order': False, 'shape': (" + string.Join(", ", shape) + (shape.Length == 1 ? "," : "") + "), }";
            // The 10 bytes before the header and the header up to its newline fill whole 64-byte blocks.
            header = header.PadRight((header.Length + 11 + 63) / 64 * 64 - 11) + "\n";
            var bytes = new List<byte> { 0x93 };
            bytes.AddRange(Encoding.ASCII.GetBytes("NUMPY"));
            bytes.AddRange(new byte[] { 1, 0, (byte)(header.Length % 256), (byte)(header.Length / 256) });
            bytes.AddRange(Encoding.ASCII.GetBytes(header));
            bytes.AddRange(data);
            return bytes.ToArray();
        }

        [Fact]
        public void MnistAndCifar10ReadSmallFilesUnderKerasHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "pug-keras-" + Guid.NewGuid());
            string saved = Environment.GetEnvironmentVariable("KERAS_HOME");
            Environment.SetEnvironmentVariable("KERAS_HOME", home);
            try
            {
                // Before any file exists, the loader gives one warning naming mnist.npz and
                // KERAS_HOME.
                var missing = Solve<MNIST_GUI>(null, "run", true);
                Assert.Contains("mnist.npz not found", Host.Problems(missing).Single());
                Assert.Contains("KERAS_HOME", Host.Problems(missing).Single());

                string datasets = Path.Combine(home, "datasets");
                Directory.CreateDirectory(Path.Combine(datasets, "cifar-10-batches-bin"));
                // 3 * 784 bytes make three 28x28 images; the values wrap at 251 to stay within a
                // byte.
                var images = Enumerable.Range(0, 3 * 784).Select(i => (byte)(i % 251)).ToArray();
                using (var zip = new ZipArchive(File.Create(Path.Combine(datasets, "mnist.npz")), ZipArchiveMode.Create))
                {
                    // The zip holds two training images (1568 bytes) labelled 7 and 2, and one
                    // test image labelled 9.
                    foreach (var entry in new[] { ("x_train", Npy(images.Take(1568).ToArray(), 2, 28, 28)), ("y_train", Npy(new byte[] { 7, 2 }, 2)),
                        ("x_test", Npy(images.Skip(1568).ToArray(), 1, 28, 28)), ("y_test", Npy(new byte[] { 9 }, 1)) })
                        using (var stream = zip.CreateEntry(entry.Item1 + ".npy").Open())
                            stream.Write(entry.Item2, 0, entry.Item2.Length);
                }
                // Files b = 1 to 5 are the training batches and b = 6 the test batch.
                for (int b = 1; b <= 6; b++)
                {
                    // One record a file: the label b, then each channel's 1024 pixels (channel c is 10 * c + b).
                    var record = new[] { (byte)b }.Concat(Enumerable.Range(0, 3072).Select(i => (byte)(10 * (i / 1024) + b))).ToArray();
                    File.WriteAllBytes(Path.Combine(datasets, "cifar-10-batches-bin", b == 6 ? "test_batch.bin" : $"data_batch_{b}.bin"), record);
                }

                var mnist = Solve<MNIST_GUI>(null, "run", true);
                Assert.Empty(Host.Problems(mnist));
                // Each output reports one sample's shape and the batch count: 2 training samples
                // and 1 test sample.
                Assert.Equal(new[] { "Tensor->Shape:28,28;Batch:2", "Tensor->Shape:1;Batch:2", "Tensor->Shape:28,28;Batch:1", "Tensor->Shape:1;Batch:1" },
                    Enumerable.Range(0, 4).Select(i => Host.Out(mnist, i).Single().ToString()));
                Assert.Equal(new double[] { 7, 2 }, Host.Out(Solve<TensorDeconstruct_GUI>(null, "Tensor", Host.Out(mnist, 1).Single()), 0).Cast<double>());
                Assert.Equal(images.Skip(1568).Select(v => (double)v), Host.Out(Solve<TensorDeconstruct_GUI>(null, "Tensor", Host.Out(mnist, 2).Single()), 0).Cast<double>());

                var cifar = Solve<CIFAR10_GUI>(null, "run", true);
                Assert.Empty(Host.Problems(cifar));
                Assert.Equal(new[] { "Tensor->Shape:32,32,3;Batch:5", "Tensor->Shape:1;Batch:5", "Tensor->Shape:32,32,3;Batch:1", "Tensor->Shape:1;Batch:1" },
                    Enumerable.Range(0, 4).Select(i => Host.Out(cifar, i).Single().ToString()));
                var pixels = Solve<TensorDeconstruct_GUI>(null, "Tensor", Host.Out(cifar, 0).Single(), "Batch", 1);
                // The second sample is b = 2, and its first pixels read 2, 12, 22 twice, so the
                // file's per-channel planes come out interleaved per pixel in shape 32, 32, 3.
                Assert.Equal(new double[] { 2, 12, 22, 2, 12, 22 }, Host.Out(pixels, 0).Cast<double>().Take(6));
            }
            finally
            {
                // Runs even when an assertion fails; a null saved value removes the variable
                // again.
                Environment.SetEnvironmentVariable("KERAS_HOME", saved);
                if (Directory.Exists(home))
                    Directory.Delete(home, true);
            }
        }

        [Fact]
        public void UnusableInputsGiveAWarningAndNoLayer()
        {
            var input = Layer("Input Layer", "Shape", 8);
            var tensor = Solve<TensorConstruct_GUI>(null, "Values", new[] { 1.0, 2.0 }, "Shape", 2);
            // Each layer is solved with one unusable input; its single warning must be the given
            // text plus a fixed sentence, and no layer comes out.
            foreach (var (layer, warning) in new[] {
                (Layer("Dense Layer", "Parent", tensor, "Size", 3), "Parent is not a layer. "),
                (Layer("Input Layer", "Shape", new[] { 4, 0 }), "Check input shape. "),
                (Layer("Reshape Layer", "Parent", input, "Shape", new[] { 0, 8 }), "Check input shape. "),
                (Layer("Dense Layer", "Parent", input, "Size", 3, "Activator", 5), "Check activator and initializers. "),
                (Layer("Dense Layer", "Parent", input, "Size", 3, "Bias initializer", 9), "Check activator and initializers. "),
                (Layer("Conv2D Layer", "Parent", input, "Filters", 3, "Padding", 2), "Check padding, activator and initializers. "),
                (Layer("MaxPooling2D Layer", "Parent", input, "Pool size", 2, "Stride", 2, "Padding", -1), "Check padding. ") })
            {
                Assert.Equal(warning + "It may cause errors.", Host.Problems(layer).Single());
                Assert.Empty(Host.Out(layer, 0));
            }
        }

        [Fact]
        public void InitializersTakeTheirValuesOrTheStatedDefaults()
        {
            var input = Layer("Input Layer", "Shape", 50);
            // Dense has two inputs named Values, at indices 4 and 6 after Kernel initializer (3)
            // and Bias initializer (5), so they are set by index: 0.5 for the constant kernel and
            // 2 to 3 for the uniform bias.
            var constant = Layer("Dense Layer", "Parent", input, "Size", 40, "Kernel initializer", (int)InitializerType.Constant, 4, 0.5,
                "Bias initializer", (int)InitializerType.RandomUniform, 6, new[] { 2.0, 3.0 });
            var defaults = Layer("Dense Layer", "Parent", constant, "Size", 40, "Kernel initializer", (int)InitializerType.RandomUniform,
                "Bias initializer", (int)InitializerType.Constant);
            // Trainable variables come as kernel then bias for each Dense layer, so weights[0] and
            // weights[1] belong to the first.
            var weights = Model(defaults).Model.TrainableVariables.Select(v => v.numpy().ToArray<float>()).ToList();

            Assert.All(weights[0], w => Assert.Equal(0.5f, w));
            Assert.All(weights[1], b => Assert.InRange(b, 2, 3));
            Assert.All(weights[2], w => Assert.InRange(w, -0.05f, 0.05f));
            // Without values, RandomUniform stays within ±0.05 yet spreads over more than 0.05, so
            // not every draw is the same value; Constant gives 0.
            Assert.True(weights[2].Max() - weights[2].Min() > 0.05f);
            Assert.All(weights[3], b => Assert.Equal(0, b));
        }

        [Fact]
        public void EmptyKernelAndStrideGive5x5And1x1()
        {
            var input = Layer("Input Layer", "Shape", new[] { 28, 28, 1 });
            // With no kernel or stride, a 5x5 kernel at stride 1 without padding takes 28 to 24
            // (28 - 5 + 1).
            var valid = Layer("Conv2D Layer", "Parent", input, "Filters", 2);
            var same = Layer("Conv2DTranspose Layer", "Parent", valid, "Filters", 2, "Padding", 1);
            // Padding 1 keeps the transpose at 24; Skip(1) leaves out the input layer.
            Assert.Equal(new[] { "(None, 24, 24, 2)", "(None, 24, 24, 2)" }, Model(same).Model.Layers.Skip(1).Select(l => l.InboundNodes[0].Outputs.shape.ToString()));
        }

        [Fact]
        public void TensorRulesOfOperationsAndReshape()
        {
            var tensor = Solve<TensorConstruct_GUI>(null, "Values", new[] { 1.0, 2.0, 3.0, 4.0 }, "Shape", 2);
            // A layer fed into the Tensor input reads as a null tensor.
            var notTensor = Solve<TensorOperations_GUI>("Tensor Addition", "Tensor", Layer("Input Layer", "Shape", 2), "Values", 1);
            Assert.Equal("Input tensor is null. It may cause errors.", Host.Problems(notTensor).Single());
            Assert.Empty(Host.Out(notTensor, 0));

            // Four values in shape 2 are two samples of 2 each, which shape 3 cannot hold.
            var wrongSize = Solve<TensorReshape_GUI>(null, "Tensor", tensor, "Shape", 3);
            Assert.Contains("Shape 3 holds 3 values, a sample of the tensor holds 2.", Host.Problems(wrongSize).Single());
            Assert.Empty(Host.Out(wrongSize, 0));
        }
    }
}
