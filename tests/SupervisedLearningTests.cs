using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Pug.Agents;
using Pug.GUI;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Xunit;

namespace Pug.Tests
{
    /// <summary>
    /// SL Agent's units are solved behind its expiry check; the other components whole.
    /// </summary>
    public class SupervisedLearningTests
    {
        static readonly string[] Abc = { "a", "b", "c" };

        // n points round (-2,0), (2,0), (0,3), labels 0, 1, 2 in turn: the held-out part has all.
        static Tensor Points(int n, int seed, out Tensor y)
        {
            var random = new Random(seed);
            float[,] centres = { { -2, 0 }, { 2, 0 }, { 0, 3 } };
            var x = new List<float>();
            var labels = new List<float>();
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < 2; j++)
                    x.Add(centres[i % 3, j] + (float)random.NextDouble() - 0.5f);
                labels.Add(i % 3);
            }
            // Labels take shape {1} and points shape {2}, one of each per sample.
            y = new Tensor(labels, new List<int> { 1 });
            return new Tensor(x, new List<int> { 2 });
        }

        // Inputs given as name, value pairs (an array for a list; null: left empty).
        static T With<T>(T component, object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i += 2)
                if (inputs[i + 1] != null)
                    Host.Set(component, inputs[i], inputs[i + 1] is Array list ? list.Cast<object>().ToArray() : new[] { inputs[i + 1] });
            return component;
        }

        static GH_Component Agent(string unit, params object[] inputs) => With(Host.Place<SupervisedLearning_GUI>(unit), inputs);

        static string Solve(GH_Component component, SubComponent unit)
        {
            // The unit is solved straight on the component's data; an empty message means success.
            unit.SolveInstance(Host.Access(component), out string msg, out _);
            return msg;
        }

        static GH_Component Predict(object agent, object x, string unit = "Classification", string path = null)
        {
            var predict = With(Host.Place<PredictData_GUI>(unit), new[] { "Agent", agent, "X", x, "Path", path });
            predict.ComputeData();
            return predict;
        }

        internal static GH_Component Layer(string unit, GH_Component parent, params object[] inputs)
        {
            var layer = With(Host.Place<Layer_GUI>(unit), inputs);
            // Only the Input Layer has no parent; every other layer takes output 0 of the one
            // before.
            if (parent != null)
                Host.Wire(layer, "Parent", parent, 0);
            layer.ComputeData();
            Assert.Empty(Host.Problems(layer));
            return layer;
        }

        internal static ANN Model(GH_Component output)
        {
            var model = Host.Place<CreateModel2_GUI>();
            Host.Wire(model, "Layer", output, 0);
            model.ComputeData();
            return (ANN)Host.Out(model, 0).Single();
        }

        /// <summary>
        /// Activator 3 passes the softmax check below and 0 fails it.
        /// </summary>
        static ANN Classifier(int inputs, int units, int activator) =>
            Model(Layer("Dense Layer", Layer("Input Layer", null, "Shape", inputs), "Size", units, "Activator", activator));

        static GH_Component Trained(out ClassificationAgent agent, SupervisedLearningClassification_GUI unit = null, string path = null)
        {
            // Sixty points give twenty per label; seed 1 keeps the run repeatable.
            var x = Points(60, 1, out Tensor y);
            var sl = Agent("Classification", "run", true, "X", x, "Y", y, "Labels", Abc,
                "Hidden", 8, "Batch Size", 4, "Epochs", 100, "Path", path);
            Assert.Equal("", Solve(sl, unit ?? new SupervisedLearningClassification_GUI()));
            agent = (ClassificationAgent)Host.Out(sl, 0).Single();
            return sl;
        }

        static float[] Probabilities(GH_Component predict) => Host.Out(predict, 1).Select(Convert.ToSingle).ToArray();

        [Fact]
        public void ClassifierLearnsSeparableLabelsAndPredictDataLabelsFreshPoints()
        {
            // The Path is a folder not made yet; the weights go in it under the sized name.
            string dir = Path.Combine(Path.GetTempPath(), "pug-sl-" + Guid.NewGuid());
            var sl = Trained(out ClassificationAgent agent, path: dir);
            // The name is built from the sizes: 2 inputs, 8 hidden units, 3 labels.
            Assert.Equal("Classification_Model_2_8_3", agent.NeuralNetwork.Name);
            Assert.True(File.Exists(dir + "\\" + agent.NeuralNetwork.Name + ".hd5"));
            Directory.Delete(dir, true);
            var acc = Host.Out(sl, 1).Cast<double>().ToList();
            // The history has one accuracy per epoch.
            Assert.Equal(100, acc.Count);
            Assert.True(acc.Last() >= 0.95, string.Join(", ", acc));

            var predict = Predict(agent, Points(9, 2, out _));
            // The points cycle through labels 0, 1, 2, so the predicted names cycle through a, b,
            // c.
            Assert.Equal(Enumerable.Range(0, 9).Select(i => "abc"[i % 3].ToString()), Host.Out(predict, 0));
            var tree = predict.Params.Output[1].VolatileData;
            // Each point gets its own branch of class probabilities, which sum to 1.
            Assert.Equal(9, tree.Paths.Count);
            foreach (GH_Path path in tree.Paths)
                Assert.Equal(1.0, tree.get_Branch(path).Cast<GH_Number>().Sum(n => n.Value), 5);
        }

        [Fact]
        public void RegressionLowersItsErrorAndPredictsTheLine()
        {
            // 7 and 40 share no factor, so i * 7 % 40 visits 0 to 39 once each; x covers -1 to
            // 0.95 in steps of 0.05, shuffled (i = 1 gives -0.65).
            var x = Enumerable.Range(0, 40).Select(i => -1 + i * 7 % 40 / 20f).ToList();
            string dir = Path.Combine(Path.GetTempPath(), "pug-sl-" + Guid.NewGuid());
            var sl = Agent("Regression", "run", true, "X", new Tensor(x, new List<int> { 1 }),
                "Y", new Tensor(x.Select(v => 2 * v + 1).ToList(), new List<int> { 1 }), "Hidden", 16, "Batch Size", 2, "Epochs", 200, "Path", dir);
            Assert.Equal("", Solve(sl, new SupervisedLearningRegression_GUI()));
            string name = ((RegressionAgent)Host.Out(sl, 0).Single()).NeuralNetwork.Name;
            Assert.EndsWith("_1_16_1", name);
            Assert.True(File.Exists(dir + "\\" + name + ".hd5"));
            Directory.Delete(dir, true);
            var mae = Host.Out(sl, 1).Cast<double>().ToList();
            Assert.Equal(200, mae.Count);
            // Error is mean absolute error, one per epoch; the last must fall below a tenth of the
            // first.
            Assert.True(mae.Last() < mae.First() / 10, string.Join(", ", mae));

            var fresh = new List<float> { -0.7f, 0.1f, 0.9f };
            var predict = Predict(Host.Out(sl, 0).Single(), new Tensor(fresh, new List<int> { 1 }), "Regression");
            var values = Host.Out(predict, 0).Cast<double>().ToList();
            for (int i = 0; i < fresh.Count; i++)
                Assert.InRange(values[i], 2 * fresh[i] + 1 - 0.2, 2 * fresh[i] + 1 + 0.2);
        }

        [Fact]
        public void ExplicitAnnFromKerasModelIsAcceptedOnlyWithASoftmaxOutput()
        {
            var x = Points(30, 3, out Tensor y);
            var sl = Agent("Classification", "run", true, "X", x, "Y", y, "Labels", Abc, "ANN", Classifier(2, 3, 3));
            var unit = new SupervisedLearningClassification_GUI();
            Assert.Equal("", Solve(sl, unit));
            var agent = (ClassificationAgent)Host.Out(sl, 0).Single();
            // A network passed in is not implicit, so the agent reports no layer sizes of its own.
            Assert.False(agent.NeuralNetwork.ImplicitNetwork);
            Assert.Equal("", agent.get_layers_units());
            Assert.Equal(2, Host.Out(sl, 1).Count);

            // The same network with other label names keeps its weights and takes the names.
            Host.Set(sl, "Labels", "x", "y", "z");
            Solve(sl, unit);
            Assert.Equal(new[] { "x", "y", "z" }, ((ClassificationAgent)Host.Out(sl, 0).Single()).Labels);

            Host.Set(sl, "ANN", Classifier(2, 3, 0));
            Assert.Equal("The last layer must have a softmax activation function. ", Solve(sl, new SupervisedLearningClassification_GUI()));
            // A rejected network leaves the agent output empty.
            Assert.Empty(Host.Out(sl, 0));
        }

        [Fact]
        public void WeightsSavedThroughPathLoadIntoAFreshAgentThroughPredictData()
        {
            // A Path ending in .hd5 is used as the file itself, not as a folder.
            string file = Path.GetTempPath() + Guid.NewGuid() + ".hd5";
            Trained(out ClassificationAgent trained, path: file);
            var fresh = Points(9, 2, out _);
            var expected = Probabilities(Predict(trained, fresh));

            var x = Points(60, 1, out Tensor y);
            // With run false the network is untrained, so its random weights give other
            // probabilities until the file is loaded.
            var untrained = Agent("Classification", "run", false, "X", x, "Y", y, "Labels", Abc, "Hidden", 8);
            Solve(untrained, new SupervisedLearningClassification_GUI());
            var agent = Host.Out(untrained, 0).Single();
            Assert.NotEqual(expected, Probabilities(Predict(agent, fresh)));
            Assert.Equal(expected, Probabilities(Predict(agent, fresh, path: file)));
            File.Delete(file);
        }

        [Fact]
        public void DeconstructAnnListsTheTrainedLayersWeightsAndBiases()
        {
            Trained(out ClassificationAgent agent);
            var deconstruct = Host.Place<DeconstructANN_GUI>();
            Host.Set(deconstruct, "Agent", agent);
            deconstruct.ComputeData();
            Assert.Single(Host.Out(deconstruct, 0));
            Assert.Equal(3, Host.Out(deconstruct, 1).Count);
            var output = deconstruct.Params.Output;
            Assert.Equal(agent.NeuralNetwork.Model.Layers[1].TrainableVariables[0].numpy().ToArray<float>(),
                output[2].VolatileData.get_Branch(new GH_Path(0, 1)).Cast<IGH_Goo>().Select(g => Convert.ToSingle(g.ScriptVariable())));
            // Input, Dense 8 and Dense 3 give weight counts 0, 2 × 8 and 8 × 3 and bias counts 0,
            // 8 and 3; the input layer has no branch, counted here as 0.
            Assert.Equal(new[] { 0, 16, 24, 0, 8, 3 }, new[] { 2, 3 }.SelectMany(k => Enumerable.Range(0, 3).Select(j => output[k].VolatileData.get_Branch(new GH_Path(0, j))?.Count ?? 0)));
        }

        [Fact]
        public void UnitKeepsItsTrainedNetworkWhileItsOutputsAreCopies()
        {
            // The same unit is solved each time because it holds the trained network between
            // solves.
            var unit = new SupervisedLearningClassification_GUI();
            var sl = Trained(out ClassificationAgent held, unit);
            var acc = Host.Out(sl, 1);
            var fresh = Points(9, 2, out _);
            var before = Probabilities(Predict(held, fresh));

            // run false: the same network and history come out again, under new label names.
            Host.Set(sl, "run", false);
            Host.Set(sl, "Labels", "x", "y", "z");
            Solve(sl, unit);
            Assert.Equal(before, Probabilities(Predict(Host.Out(sl, 0).Single(), fresh)));
            Assert.Equal(Enumerable.Range(0, 9).Select(i => "xyz"[i % 3].ToString()), Host.Out(Predict(Host.Out(sl, 0).Single(), fresh), 0));
            Assert.Equal(acc, Host.Out(sl, 1));

            // Training goes on from there, changing the new output, not the one held; other Hidden
            // sizes give a new network.
            Host.Set(sl, "run", true);
            Solve(sl, unit);
            Assert.NotEqual(before, Probabilities(Predict(Host.Out(sl, 0).Single(), fresh)));
            // The agent taken out earlier is unchanged, so each output is a copy of the held
            // network.
            Assert.Equal(before, Probabilities(Predict(held, fresh)));
            Assert.True(Host.Out(sl, 1).Cast<double>().First() >= 0.9);
            // Two hidden sizes give Input, two hidden layers and output: 4 layers.
            Host.Set(sl, "Hidden", 4, 4);
            Solve(sl, unit);
            Assert.Equal(4, ((ClassificationAgent)Host.Out(sl, 0).Single()).NeuralNetwork.Model.Layers.Count);
        }

        [Theory]
        [InlineData(2, 4, "The last layer must have the same number of units as labels are. ")]
        [InlineData(3, 3, "The input tensor is not compatible with the input shape. ")]
        public void ClassificationRejectsAnAnnThatDoesNotFitLabelsOrInput(int inputs, int units, string message)
        {
            var x = Points(6, 3, out Tensor y);
            var sl = Agent("Classification", "run", false, "X", x, "Y", y, "Labels", Abc, "ANN", Classifier(inputs, units, 3));
            Assert.Equal(message, Solve(sl, new SupervisedLearningClassification_GUI()));
        }

        [Fact]
        public void PredictDataWarnsOfAnAgentOfTheOtherKindOrAMissingTensor()
        {
            var agent = new ClassificationAgent();
            var x = Points(3, 2, out _);
            foreach (var (predict, message) in new[] {
                (Predict(agent, x, "Regression"), "Input agent is not a regression agent."),
                (Predict(new RegressionAgent(), x), "Input agent is not a classification agent."),
                (Predict(agent, agent), "Input tensor is null.") })
            {
                // Each case only warns, with the same suffix, and predicts nothing.
                Assert.Equal(new[] { message + " It may cause errors." }, predict.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
                Assert.Empty(Host.Out(predict, 0));
            }
        }
    }
}
