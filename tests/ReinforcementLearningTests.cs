/*
 * Tests the CartPole environment and the DQN agents by solving their Grasshopper components in
 * process and reading their outputs. Solve sets inputs as name/value pairs and recomputes, so one
 * placed component can be solved again with only some inputs changed. Reset supplies a fresh
 * environment and its state, and State wraps those values as a Tensor. Q applies an agent's
 * network directly, so tests can check greedy choices and see whether training moved the weights.
 * Saved files go under the temp folder with unique names and are deleted after a load has been
 * compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Pug.Agents;
using Pug.Environments;
using Pug.GUI;
using Pug.Neural_Networks;
using Pug.Utilities;
using Rhino.Geometry;
using Xunit;

namespace Pug.Tests
{
    /// <summary>
    /// DQN Agent checks the expiry date first, so its agents are made behind the check with the
    /// constructors and Load it calls; the other CartPole and DQN components are solved whole.
    /// </summary>
    public class ReinforcementLearningTests
    {
        /// <summary>
        /// Even indexes name an input and the slot after each holds its value, so inputs must come
        /// in pairs. An array value is spread into a list of items, and any other value becomes a
        /// one-item list. The component itself is returned, so earlier inputs stay set when it is
        /// solved again, as the step loop below relies on.
        /// </summary>
        static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i += 2)
                Host.Set(component, inputs[i], inputs[i + 1] is Array list ? list.Cast<object>().ToArray() : new[] { inputs[i + 1] });
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Output 0 holds the environment object and output 1 its state as doubles.
        /// </summary>
        static CartPoleEnv Reset(out List<double> state)
        {
            var reset = Solve(Host.Place<CartPole_Create_GUI>(), "Reset", true);
            state = Host.Out(reset, 1).Cast<double>().ToList();
            return (CartPoleEnv)Host.Out(reset, 0)[0];
        }

        /// <summary>
        /// Values are narrowed to float with shape {4}, the length of a CartPole state.
        /// </summary>
        static Tensor State(IEnumerable<double> values) => new Tensor(values.Select(v => (float)v).ToList(), new List<int> { 4 });

        /// <summary>
        /// Reads the network's outputs for one state without going through a component, so the
        /// result can serve as a reference both for greedy choice and for detecting a weight
        /// change.
        /// </summary>
        static float[] Q(DQNAgent agent, Tensor state) => agent.ModelNetwork.Model.Apply(state.Array).numpy().ToArray<float>();

        /// <summary>
        /// Each dense layer is linked to the layer before it by that layer's ID, giving a 4-8-2
        /// network. CheckANN is asserted before the constructor so that a rejected shape fails at
        /// this line.
        /// </summary>
        static DQNAgent ExplicitAgent()
        {
            var input = new InputLayer(new List<int> { 4 });
            var hidden = new DenseLayer(input.ID, 8);
            var ann = new ANN(new List<Layer> { input, hidden, new DenseLayer(hidden.ID, 2) });
            Assert.True(DQNAgent.CheckANN(ann, null, out _));
            return new DQNAgent(ann);
        }

        [Fact]
        public void ResetEnvGivesFourSmallStateValues()
        {
            Reset(out var state);
            Assert.Equal(4, state.Count);
            Assert.All(state, v => Assert.InRange(v, -0.05, 0.05));
        }

        [Fact]
        public void StepMovesTheStateRewardsOneUntilThePoleFallsAndRefusesOtherActions()
        {
            var env = Reset(out var before);
            var step = Solve(Host.Place<CartPole_Step_GUI>(), "Env", env, "Action", 0);
            var after = Host.Out(step, 1).Cast<double>().ToList();
            Assert.NotEqual(before, after);
            // Action 0 pushes left, so the cart velocity at index 1 drops.
            Assert.True(after[1] < before[1]);
            Assert.Equal(new object[] { 1.0, false }, new[] { Host.Out(step, 2)[0], Host.Out(step, 3)[0] });

            // Pushing right every time makes the pole fall, and the bound of 100 keeps a
            // never-ending episode from hanging the test.
            int steps = 1;
            while (!(bool)Host.Out(Solve(step, "Action", 1), 3)[0])
                Assert.True(++steps < 100);
            Assert.True(Math.Abs(Host.Out(step, 1).Cast<double>().ElementAt(2)) > 12 * Math.PI / 180);

            // Action 2 is outside 0 to 1, so the component reports a problem and leaves the state
            // output empty.
            Solve(step, "Action", 2);
            Assert.Contains("action has to be between 0 and 1", Host.Problems(step));
            Assert.Empty(Host.Out(step, 1));
        }

        [Fact]
        public void StepIntegratesTheCartPoleByEulerOver20Milliseconds()
        {
            var env = new CartPoleEnv();
            foreach (int action in new[] { 1, 0 })
            {
                // Starting from an all-zero state lets one Euler step be worked out by hand.
                env.state = global::NumSharp.np.array(new double[4]);
                var (state, reward, done, _) = env.Step(action);
                double sign = action == 1 ? 1 : -1;
                // Force 10 N on cart 1 kg and pole 0.1 kg of half-length 0.5: x'' 9.756, theta'' -14.634.
                var expected = new[] { 0, sign * 0.19512, 0, sign * -0.29268 };
                Assert.All(expected.Zip(state.Cast<double>(), (e, v) => e - v), d => Assert.InRange(d, -1e-5, 1e-5));
                Assert.Equal((1.0, false), (reward, done));
            }
        }

        [Fact]
        public void RenderGivesTheCartAndThePoleOfTheCurrentState()
        {
            var env = Reset(out var state);
            var render = Solve(Host.Place<CartPole_Render_GUI>(), "Env", env);
            var cart = Host.Out(render, 0).OfType<Polyline>().Single();
            var pole = Host.Out(render, 0).OfType<Line>().Single();
            // The cart outline is closed, since its first and last vertices coincide.
            Assert.Equal(cart[0], cart[cart.Count - 1]);
            Assert.Equal(state[0], (cart[0].X + cart[1].X) / 2, 6);
            Assert.Equal(state[0], pole.From.X, 6);
            // The pole is hinged at the cart's x and has length 1, so its horizontal reach is
            // sin(angle).
            Assert.Equal(Math.Sin(state[2]), pole.To.X - pole.From.X, 6);
            Assert.Equal(1, pole.Length, 6);
        }

        [Fact]
        public void DqnAgentsFromSizesAndFromAnAnnChooseRandomOrGreedyActions()
        {
            var state = State(new[] { 0.01, -0.02, 0.03, 0.5 });
            // The third takes the sized agent's implicit network as its ANN.
            foreach (var agent in new[] { new DQNAgent(4, new List<int> { 16 }, 2, "DQN"), ExplicitAgent(), new DQNAgent(new ANN(new DQNAgent(4, new List<int> { 16 }, 2).ModelNetwork)) })
            {
                // With ε 0 the choice must be the argmax of Q, with a tie going to action 0.
                var choose = Solve(Host.Place<DQN_ChooseAction_GUI>(), "DQN Agent", agent, "State", state, "ε", 0.0);
                var q = Q(agent, state);
                Assert.Equal(q[1] > q[0] ? 1 : 0, Host.Out(choose, 0)[0]);
                // With ε 1, forty random draws are expected to produce both actions.
                var random = Enumerable.Range(0, 40).Select(_ => (int)Host.Out(Solve(choose, "ε", 1.0), 0)[0]).ToList();
                Assert.Equal(new[] { 0, 1 }, random.Distinct().OrderBy(a => a));
            }
        }

        [Fact]
        public void ReplayMemoryTrainsOnCartPoleTransitionsOnceMinSizeIsStoredAndSavesForLoad()
        {
            var agent = new DQNAgent(4, new List<int> { 16 }, 2, "DQN");
            var env = Reset(out var state);
            var probe = State(state);
            var memory = Host.Place<DQN_ReplayMemory_GUI>();
            // Training waits until 6 transitions are stored, then samples batches of 4.
            Solve(memory, "Agent", agent, "Train", true, "Batch Size", 4, "Min size", 6, "Update target", 2);
            var q = Q(agent, probe);
            string path = Path.Combine(Path.GetTempPath(), "pug-dqn-" + Guid.NewGuid() + ".hd5");
            for (int i = 1; i <= 8; i++)
            {
                // The actions alternate 1, 0, 1, and so on.
                var (next, reward, done, _) = env.Step(i % 2);
                var newState = Helper.numSharpNDArray_to_list(next);
                Solve(memory, "State", State(state), "Action", i % 2, "New State", State(newState), "Reward", reward, "Done", done, "Save", i == 8, "Path", path);
                Assert.Empty(Host.Problems(memory));
                Assert.Same(agent, Host.Out(memory, 0)[0]);
                // Transitions 1 to 5 leave the weights as they were. On transition 6 the memory
                // reaches its minimum size, training begins, and Q differs from the snapshot from
                // then on.
                Assert.Equal(i >= 6, !q.SequenceEqual(Q(agent, probe)));
                state = newState;
            }
            Assert.Equal(8, agent.ReplayMemory.Length);

            var loaded = new DQNAgent(4, new List<int> { 16 }, 2, "DQN");
            // A fresh agent with the same sizes that loads the saved file must give identical Q
            // values.
            loaded.Load(path);
            Assert.Equal(Q(agent, probe), Q(loaded, probe));
            File.Delete(path);

            // A folder not made yet is made, and the weights go in it under the sized name.
            string dir = Path.Combine(Path.GetTempPath(), "pug-dqn-" + Guid.NewGuid());
            Solve(memory, "Path", dir);
            Assert.Equal("DQN_4_16_2_Model", agent.ModelNetwork.Name);
            Assert.True(File.Exists(dir + "\\" + agent.ModelNetwork.Name + ".hd5"));
            Directory.Delete(dir, true);

            // A 2×2 New State against a 4-element State is refused with a shape message.
            Solve(memory, "New State", new Tensor(new List<float> { 1, 2, 3, 4 }, new List<int> { 2, 2 }));
            Assert.Contains("State Tensor and New State Tensor have different shapes!", Host.Problems(memory));
        }

        [Fact]
        public void LegacyComponentsCreateChooseTrainSaveAndLoad()
        {
            string dir = Path.GetTempPath(), name = "pug-dqn-old-" + Guid.NewGuid();
            var create = Solve(Host.Place<DQN_CreateAgent_GUI_OBSOLETE>(), "Input", 4, "Hidden", new[] { 16 }, "Output", 2);
            var agent = (DQNAgent_OLD)Host.Out(create, 0)[0];
            var state = new[] { 0.01, -0.02, 0.03, 0.5 };
            // The legacy network takes a batch, so the state is passed as one 1×4 row.
            Func<DQNAgent_OLD, float[]> q = a => a.ModelNetwork.Apply(Row(state)).numpy().ToArray<float>();

            var choose = Solve(Host.Place<DQN_ChooseAction_GUI_OBSOLETE>(), "DQN Agent", agent, "State", state, "ε", 0.0);
            var before = q(agent);
            // The legacy chooser puts the action on output 1.
            Assert.Equal(before[1] > before[0] ? 1 : 0, Host.Out(choose, 1)[0]);

            var memory = Host.Place<DQN_ReplayMemory_GUI_OBSOLETE>();
            Solve(memory, "Agent", agent, "Action", 1, "Reward", 1.0, "Train", true, "Batch Size", 4, "Min size", 6, "Update target", 1, "Learning Rate", 0.05);
            // The last trainable variable is the output bias, and it is copied here for comparison
            // after training.
            var bias = agent.ModelNetwork.TrainableVariables.Last().numpy().ToArray<float>();
            for (int i = 1; i <= 6; i++)
            {
                // Each new state is offset by 0.01 × i, so every stored transition differs. Done
                // turns true from i = 5. Only at i = 6 are six transitions stored, so only then
                // does Q change.
                Solve(memory, "State", state, "New state", state.Select(v => v + 0.01 * i).ToArray(), "Done", i >= 5, "Save", i == 6, "Name", name, "Path", dir);
                Assert.Empty(Host.Problems(memory));
                Assert.Equal(i == 6, !before.SequenceEqual(q(agent)));
            }
            // One Adam step at the given rate moves the taken action's output bias by that rate.
            Assert.Equal(0.05, agent.ModelNetwork.TrainableVariables.Last().numpy().ToArray<float>()[1] - bias[1], 3);

            // Giving Create a file path makes it output a new agent loaded from that file.
            var loaded = (DQNAgent_OLD)Host.Out(Solve(create, "Path", Path.Combine(dir, name + ".hd5")), 0)[0];
            Assert.NotSame(agent, loaded);
            Assert.Equal(q(agent), q(loaded));
            File.Delete(Path.Combine(dir, name + ".hd5"));
        }

        /// <summary>
        /// Shapes the state as a single row, (1, 4), for the legacy network.
        /// </summary>
        static Tensorflow.NumPy.NDArray Row(double[] state) => Tensorflow.NumPy.np.array(state.Select(v => (float)v).ToArray()).reshape((1, 4));
    }
}
