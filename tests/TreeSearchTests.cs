/*
 * Tests the Monte Carlo tree search by driving a Simulate Tree component one solve at a time with
 * a small number game, then checks the tree it grows and the path Tree Policy reads from it. The
 * Tree object is the shared state: each solve moves its CurrentNode and updates node visits and
 * values, and Tree Policy is solved afterwards on the same object. Play loops the game until the
 * component reports Done, and AllNodes gathers every node so that counts and reused nodes can be
 * checked. Node expansion, best-child choice, backpropagation and state matching are also
 * exercised directly on hand-built nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Pug.GUI;
using Pug.MCTS;
using Xunit;

namespace Pug.Tests
{
    /// <summary>
    /// Create Tree checks the expiry date first, so the tree is built as it builds it right after
    /// the check; Simulate Tree and Tree Policy are solved whole.
    /// </summary>
    public class TreeSearchTests
    {
        /// <summary>
        /// A tree as Create Tree makes it right after the check, and a Simulate Tree wired to it.
        /// </summary>
        static SimulateTree_GUI Simulate(int simulations, bool sequenceIndependent, out Tree tree)
        {
            // CurrentNode must start at the root, as Create Tree sets it.
            var root = new Node(new List<int>(), null);
            tree = new Tree(root, simulations, sequenceIndependent);
            tree.CurrentNode = root;
            var sim = Host.Place<SimulateTree_GUI>();
            Host.Set(sim, "Tree", tree);
            return sim;
        }

        /// <summary>
        /// Solves Simulate Tree with a state, its actions (one branch each) and its reward; true when Done.
        /// </summary>
        static bool Step(SimulateTree_GUI sim, IEnumerable<int> state, int[] actions, bool terminal = false, double reward = 0)
        {
            // Each action gets its own branch {0}, {1}, … in order, so each branch holds exactly
            // one action.
            var branches = new GH_Structure<GH_Integer>();
            foreach (int a in actions)
                branches.Append(new GH_Integer(a), new GH_Path(branches.PathCount));
            // Inputs are set by index: 1 is the state, 2 the actions, 3 terminal and 4 the reward.
            // Output 3 reports Done.
            Host.Set(sim, 2, branches);
            Host.Set(sim, 1, state.Cast<object>().ToArray());
            Host.Set(sim, 3, terminal);
            Host.Set(sim, 4, reward);
            sim.ComputeData();
            Assert.Empty(Host.Problems(sim));
            return (bool)Host.Out(sim, 3)[0];
        }

        /// <summary>
        /// The game: a state is 0 followed by the numbers chosen (1 to 3) until the sum reaches 4;
        /// reward 1 for exactly 4. Each returned action's new state is fed back in until Done.
        /// </summary>
        static Tree Play(int simulations, bool sequenceIndependent)
        {
            var sim = Simulate(simulations, sequenceIndependent, out var tree);
            var state = new List<int> { 0 };
            // A state is terminal once its sum reaches 4, and the reward is 1 only for exactly 4.
            // For example, 0,1,3 ends with 1 and 0,3,2 ends with 0.
            while (!Step(sim, state, new[] { 1, 2, 3 }, state.Sum() >= 4, state.Sum() == 4 ? 1.0 : 0.0))
                state = Host.Out(sim, 1).Cast<int>().Concat(Host.Out(sim, 2).Cast<int>()).ToList();
            return tree;
        }

        static List<Node> AllNodes(Node root)
        {
            var nodes = new List<Node> { root };
            // The list grows as it is walked, making a breadth-first gather. The Contains check
            // keeps a child shared by two parents from being listed twice.
            for (int i = 0; i < nodes.Count; i++)
                nodes.AddRange(nodes[i].Children.Where(child => !nodes.Contains(child)));
            return nodes;
        }

        /// <summary>
        /// Sorting makes any order of the same numbers give one key, so 0,2,1 and 0,1,2 both become
        /// "0,1,2".
        /// </summary>
        static string Key(Node node) => string.Join(",", ((List<object>)node.State).Select(x => (int)x).OrderBy(x => x));

        [Fact]
        public void SimulateTreeRunsTheSimulationsAndTreePolicyFollowsTheHighestQ()
        {
            var tree = Play(200, false);

            Assert.Equal(200, tree.CurrentIteration);
            var terminals = AllNodes(tree.Root).Where(node => node.IsTerminalNode).ToList();
            // The root's visits equal the summed visits of the terminal nodes.
            Assert.Equal(terminals.Sum(node => node.N), tree.Root.N);
            Assert.True(tree.Root.N > 10);

            var policy = Host.Place<TreePolicy_GUI>();
            Host.Set(policy, "T", tree);
            policy.ComputeData();
            var node = tree.Root;
            // Walks the highest-Q child down to a terminal node, which is the path Tree Policy is
            // expected to output.
            while (node.Children.Count > 0 && !node.IsTerminalNode)
                node = node.Children.OrderByDescending(child => child.Q).First();
            Assert.Equal(((List<object>)node.State).Cast<int>(), Host.Out(policy, 0).Cast<int>());
            Assert.Equal(4, Host.Out(policy, 0).Cast<int>().Sum());

            // A budget that ends in a rollout leaves a node whose state hasn't arrived.
            var sim = Simulate(2, false, out tree);
            Assert.False(Step(sim, new[] { 0 }, new[] { 3, 2, 1 }));
            Assert.True(Step(sim, new[] { 0, 1 }, new[] { 2 }));
            Host.Set(policy, "T", tree);
            policy.ComputeData();
            Assert.Empty(Host.Problems(policy));
            Assert.Empty(Host.Out(policy, 0));
        }

        [Fact]
        public void SequenceIndependentTreeReusesTheNodeOfAStateReachedInAnotherOrder()
        {
            // The pattern test excludes the root, whose state is an empty list.
            var nodes = AllNodes(Play(200, true).Root).Where(node => node.State is List<object> s && s.Count > 0).ToList();

            // Each sorted key belongs to one node only, and at least one node is reached from more
            // than one parent.
            Assert.All(nodes.GroupBy(Key), group => Assert.Single(group));
            Assert.Contains(nodes, shared => nodes.Count(node => node.Children.Contains(shared)) > 1);

            // 0,1,2 reaches the node of 0,2,1, whose only child ends with reward 1: the passes
            // through 0,1 are credited to 0,1, not to 0,2.
            var sim = Simulate(20, true, out var tree);
            Step(sim, new[] { 0 }, new[] { 1, 2, 3 });
            // Choosing 3 ends the episode at once with reward 0.
            Step(sim, new[] { 0, 3 }, new[] { 0 }, true);
            Step(sim, new[] { 0, 2 }, new[] { 1 });
            Step(sim, new[] { 0, 2, 1 }, new[] { 1 });
            Step(sim, new[] { 0, 2, 1, 1 }, new[] { 0 }, true, 1);
            Step(sim, new[] { 0, 1 }, new[] { 2 });
            // 0,1,2 matches the stored node 0,2,1, so this step reaches its terminal child and
            // Done.
            Assert.True(Step(sim, new[] { 0, 1, 2 }, new[] { 1 }));
            // Skip(1) drops the root, and the keys here keep their arrival order.
            var byKey = AllNodes(tree.Root).Skip(1).ToDictionary(node => string.Join(",", (List<object>)node.State));
            // Every pass through 0,1 earned 1, so its Q equals its N. The visits of 0,2,1 are the
            // passes that came through both parents.
            Assert.Equal(((double)byKey["0,1"].N, byKey["0,2"].N + byKey["0,1"].N), (byKey["0,1"].Q, byKey["0,2,1"].N));
            Assert.True(byKey["0,1"].N > 1);
            // The root's visits split exactly over its three children.
            Assert.Equal(tree.Root.N, byKey["0,1"].N + byKey["0,2"].N + byKey["0,3"].N);
        }

        [Fact]
        public void CheckIfExistingStateMatchesMovesInAnyOrderOnlyWhenSequenceIndependent()
        {
            foreach (bool independent in new[] { true, false })
            {
                var root = new Node(new List<object> { 0 }, null);
                var stored = new Node(new List<object> { 0, 1, 2 }, null);
                var tree = new Tree(root, 10, independent);
                root.UntriedActions.Push(new List<int> { 2 });
                tree.States.Add((List<object>)stored.State, stored);
                // The pushed action {2} is expanded into a fresh child of the root.
                var fresh = root.Expand(out _);
                tree.CurrentNode = fresh;

                // 0,1,3 holds different numbers from 0,1,2, so it never matches.
                Assert.False(tree.CheckIfExistingState(new List<object> { 0, 1, 3 }));
                // When sequence independent, 0,2,1 matches the stored 0,1,2, and both CurrentNode
                // and the root's child are switched to the stored node. Otherwise the fresh node
                // stays.
                Assert.Equal(independent, tree.CheckIfExistingState(new List<object> { 0, 2, 1 }));
                Assert.Same(independent ? stored : fresh, tree.CurrentNode);
                Assert.Same(independent ? stored : fresh, root.Children.Single());
            }
        }

        [Fact]
        public void BestChildTakesUnvisitedChildrenFirstThenUctAndBackpropagateReachesTheRoot()
        {
            var root = new Node(new List<object>(), null);
            root.UntriedActions.Push(new List<int> { 1 });
            root.UntriedActions.Push(new List<int> { 2 });
            // Expand takes the last pushed action first, so {2} comes before {1}.
            var a = root.Expand(out var first);
            var b = root.Expand(out _);
            Assert.Equal(new List<int> { 2 }, first);
            Assert.True(root.IsFullyExpanded());

            var leaf = new Node(new List<object>(), a);
            a.Children.Add(leaf);
            // One backpropagation adds a visit and the reward to the leaf, a, and the root.
            leaf.Backpropagate(1);
            Assert.Equal((1, 1, 1, 1.0), (leaf.N, a.N, root.N, root.Q));
            // With c = 0, the unvisited b is still taken before a.
            Assert.Same(b, root.BestChild(0));

            b.Backpropagate(0);
            a.Backpropagate(1);
            a.Backpropagate(1);
            // a: mean 1 + c * sqrt(ln 4 / 3); b: mean 0 + c * sqrt(ln 4 / 1), ahead once c > 2.
            Assert.Same(a, root.BestChild(0.1));
            // With c = 10, a scores 1 + 10 × 0.680 ≈ 7.80 while b scores 10 × 1.177 ≈ 11.77.
            Assert.Same(b, root.BestChild(10));
        }

        [Fact]
        public void CreateTreeRefusesWhileTheExpiryCheckFails()
        {
            var create = Host.Place<CreateTree_GUI>();
            Host.Set(create, 0, true);
            Host.Set(create, 1, 10);
            Host.Set(create, 2, false);
            // The expiry check fails before any tree is built, so a problem is raised and output 0
            // stays empty.
            create.ComputeData();
            Assert.NotEmpty(Host.Problems(create));
            Assert.Empty(Host.Out(create, 0));
        }
    }
}
