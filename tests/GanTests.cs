/*
 * Trains a GANAgent on synthetic 4x4 grayscale images. It checks that the weights move, that Save
 * writes the generator's weights to a .hd5 file in a newly made folder, and that a copied agent
 * predicts exactly what the trained Keras generator predicts. An agent made without training
 * predicts something else until that file is loaded into its copy. The networks come from the
 * Layer and Model helpers imported statically from SupervisedLearningTests, and Agent creates and
 * resets each agent before Train runs. The last test checks the messages given when a model or the
 * image size is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pug.Agents;
using Pug.Neural_Networks;
using Xunit;
using static Pug.Tests.SupervisedLearningTests;

namespace Pug.Tests
{
    /// <summary>
    /// GANAgent driven as GAN Agent and GAN Generate Image call it behind their expiry checks.
    /// </summary>
    public class GanTests
    {
        // 16 images of side x side x 1 in -1..1, brightness rising along the rows.
        static Tensor Images(int side)
        {
            // A fixed seed makes the noise, and so the training images, the same on every run.
            var random = new Random(5);
            var values = new List<float>();
            // i / side counts rows across all images and % side gives the row within one image, so
            // for side 4 rows 0..3 shift to -1.5..1.5, get noise in [-0.5, 0.5) and pass through
            // tanh; row 3 with no noise gives tanh(1.5), about 0.905.
            for (int i = 0; i < 16 * side * side; i++)
                values.Add((float)Math.Tanh(i / side % side - 1.5 + random.NextDouble() - 0.5));
            return new Tensor(values, new List<int> { side, side, 1 });
        }

        // Latent 8, Dense 256, BatchNorm, LeakyReLU, 1x1x256, Conv2DTranspose up to 4x4x1 tanh.
        static ANN Generator()
        {
            var dense = Layer("Dense Layer", Layer("Input Layer", null, "Shape", 8), "Size", 256);
            var reshape = Layer("Reshape Layer", Layer("LeakyReLU Layer", Layer("Batch Normalization Layer", dense)), "Shape", new[] { 1, 1, 256 });
            // With padding 1 a stride-2 transpose doubles the side, as 7 to 14 does in
            // NeuralNetworkTests, so the two layers take the 1x1 reshape to 2x2 and then to the
            // images' 4x4.
            var up = Layer("Conv2DTranspose Layer", reshape, "Filters", 8, "Kernel", new[] { 3, 3 }, "Stride", new[] { 2, 2 }, "Padding", 1);
            return Model(Layer("Conv2DTranspose Layer", up, "Filters", 1, "Kernel", new[] { 3, 3 }, "Stride", new[] { 2, 2 }, "Padding", 1, "Activator", 4));
        }

        static ANN Discriminator()
        {
            // The stride-2 Conv2D brings the 4x4 image down to 2x2x4, which is flattened for a
            // single Dense output.
            var conv = Layer("Conv2D Layer", Layer("Input Layer", null, "Shape", new[] { 4, 4, 1 }), "Filters", 4, "Kernel", new[] { 3, 3 }, "Stride", new[] { 2, 2 }, "Padding", 1);
            return Model(Layer("Dense Layer", Layer("Flatten Layer", Layer("LeakyReLU Layer", conv)), "Size", 1, "Activator", 2));
        }

        /// <summary>
        /// Every trainable variable of every network the agent returns goes into one flat array, so
        /// a change to any single weight makes the before and after arrays differ.
        /// </summary>
        static float[] Weights(GANAgent agent) => agent.GetNeuralNetworks().SelectMany(m => m.TrainableVariables).SelectMany(v => v.numpy().ToArray<float>()).ToArray();

        static GANAgent Agent(Tensor images)
        {
            var agent = new GANAgent();
            // A refusal returns false with the reason in msg, which becomes the assertion's
            // failure message.
            Assert.True(agent.CreateGeneratorAndDiscriminator(Generator(), Discriminator(), images, out string msg, true), msg);
            agent.ResetModel();
            return agent;
        }

        static void Train(GANAgent agent, Tensor images, int steps)
        {
            var generator = new List<double>();
            var discriminator = new List<double>();
            // The losses come back through the two lists: one entry per step in each, none NaN or
            // infinite.
            agent.Train(images.Array, ref generator, ref discriminator, 4, steps, false);
            Assert.Equal(steps, generator.Count);
            Assert.Equal(steps, discriminator.Count);
            Assert.All(generator.Concat(discriminator), loss => Assert.False(double.IsNaN(loss) || double.IsInfinity(loss)));
        }

        [Fact]
        public void GanTrainsSavesAndGeneratesImagesTheTrainedGeneratorGives()
        {
            var images = Images(4);
            var agent = Agent(images);
            var before = Weights(agent);
            Train(agent, images, 3);
            // Three steps must change at least one generator or discriminator weight.
            Assert.NotEqual(before, Weights(agent));

            // A folder not made yet is made for the weights.
            string dir = Path.GetTempPath() + Guid.NewGuid();
            // The weights are expected under the generator model's name plus .hd5, joined with a
            // Windows backslash.
            agent.Save(dir);
            string file = dir + "\\" + agent.Generator.Model.Name + ".hd5";
            Assert.True(File.Exists(file));

            // The latent vector runs from -1 to 0.75 in steps of 0.25 (i / 4 - 1 for i = 0..7).
            var latent = new Tensor(Enumerable.Range(0, 8).Select(i => i / 4f - 1).ToList(), new List<int> { 8 });
            var expected = agent.Generator.Model.predict(latent.Array.reshape((1, 8))).numpy().ToArray<float>();
            // The copy of the trained agent must return one 4x4x1 sample equal to the Keras
            // model's output for a batch of one.
            var generated = new Tensor(new GANAgent(agent).Predict(latent, 0));
            Assert.Equal(new List<int> { 4, 4, 1 }, generated.Shape);
            Assert.Equal(expected, generated.Array.ToArray<float>());

            // GAN Generate copies the agent it gets, then loads Path into the copy.
            var untrained = Agent(images);
            // Zero steps must still give empty loss lists.
            Train(untrained, images, 0);
            var copy = new GANAgent(untrained);
            Assert.NotEqual(expected, copy.Predict(latent, 0).ToArray<float>());
            copy.Load(file);
            // Loading the saved file into the copy restores the trained generator's predictions
            // exactly.
            Assert.Equal(expected, copy.Predict(latent, 0).ToArray<float>());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CreateGeneratorAndDiscriminatorRejectsAWrongSecondLayerAndImageSides()
        {
            var agent = new GANAgent();
            // LeakyReLU sits between the input and Dense, so Dense is not the generator's second
            // layer.
            var wrong = Model(Layer("Dense Layer", Layer("LeakyReLU Layer", Layer("Input Layer", null, "Shape", 8)), "Size", 256));
            Assert.False(agent.CreateGeneratorAndDiscriminator(wrong, Discriminator(), Images(4), out string msg, true));
            Assert.Equal("The second layer must be a Dense Layer. Check Generator. ", msg);
            // The models are valid here; only the side of 6, not a multiple of 4, is refused.
            Assert.False(agent.CreateGeneratorAndDiscriminator(Generator(), Discriminator(), Images(6), out msg, true));
            Assert.Equal("The width and height of the image must be a multiple of 4. ", msg);
        }
    }
}
