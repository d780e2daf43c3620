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
        /// The game: a state is 0 followed by the numbers chosen (1 to 3) until the sum reaches 4;
        /// reward 1 for exactly 4. Each returned action's new state is fed back in until Done.
        /// </summary>
        static Tree Play(int simulations, bool sequenceIndependent)
        {
            var root = new Node(new List<int>(), null);
            var tree = new Tree(root, simulations, sequenceIndependent);
            tree.CurrentNode = root;
            var actions = new GH_Structure<GH_Integer>();
            for (int a = 1; a <= 3; a++)
                actions.Append(new GH_Integer(a), new GH_Path(a));
            var sim = Host.Place<SimulateTree_GUI>();
            Host.Set(sim, "Tree", tree);
            Host.Set(sim, 2, actions);
            var state = new List<int> { 0 };
            while (true)
            {
                Host.Set(sim, 1, state.Cast<object>().ToArray());
                Host.Set(sim, 3, state.Sum() >= 4);
                Host.Set(sim, 4, state.Sum() == 4 ? 1.0 : 0.0);
                sim.ComputeData();
                Assert.Empty(Host.Problems(sim));
                if ((bool)Host.Out(sim, 3)[0])
                    return tree;
                state = Host.Out(sim, 1).Cast<int>().Concat(Host.Out(sim, 2).Cast<int>()).ToList();
            }
        }

        static List<Node> AllNodes(Node root)
        {
            var nodes = new List<Node> { root };
            for (int i = 0; i < nodes.Count; i++)
                nodes.AddRange(nodes[i].Children.Where(child => !nodes.Contains(child)));
            return nodes;
        }

        static string Key(Node node) => string.Join(",", ((List<object>)node.State).Select(x => (int)x).OrderBy(x => x));

        [Fact]
        public void SimulateTreeRunsTheSimulationsAndTreePolicyFollowsTheHighestQ()
        {
            var tree = Play(200, false);

            Assert.Equal(200, tree.CurrentIteration);
            var terminals = AllNodes(tree.Root).Where(node => node.IsTerminalNode).ToList();
            Assert.Equal(terminals.Sum(node => node.N), tree.Root.N);
            Assert.True(tree.Root.N > 10);

            var policy = Host.Place<TreePolicy_GUI>();
            Host.Set(policy, "T", tree);
            policy.ComputeData();
            var node = tree.Root;
            while (node.Children.Count > 0 && !node.IsTerminalNode)
                node = node.Children.OrderByDescending(child => child.Q).First();
            Assert.Equal(((List<object>)node.State).Cast<int>(), Host.Out(policy, 0).Cast<int>());
            Assert.Equal(4, Host.Out(policy, 0).Cast<int>().Sum());
        }

        [Fact]
        public void SequenceIndependentTreeReusesTheNodeOfAStateReachedInAnotherOrder()
        {
            var nodes = AllNodes(Play(200, true).Root).Where(node => node.State is List<object> s && s.Count > 0).ToList();

            Assert.All(nodes.GroupBy(Key), group => Assert.Single(group));
            Assert.Contains(nodes, shared => nodes.Count(node => node.Children.Contains(shared)) > 1);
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
                var fresh = root.Expand(out _);
                tree.CurrentNode = fresh;

                Assert.False(tree.CheckIfExistingState(new List<object> { 0, 1, 3 }));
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
            var a = root.Expand(out var first);
            var b = root.Expand(out _);
            Assert.Equal(new List<int> { 2 }, first);
            Assert.True(root.IsFullyExpanded());

            var leaf = new Node(new List<object>(), a);
            a.Children.Add(leaf);
            leaf.Backpropagate(1);
            Assert.Equal((1, 1, 1, 1.0), (leaf.N, a.N, root.N, root.Q));
            Assert.Same(b, root.BestChild(0));

            b.Backpropagate(0);
            a.Backpropagate(1);
            a.Backpropagate(1);
            // a: mean 1 + c * sqrt(ln 4 / 3); b: mean 0 + c * sqrt(ln 4 / 1), ahead once c > 2.
            Assert.Same(a, root.BestChild(0.1));
            Assert.Same(b, root.BestChild(10));
        }

        [Fact]
        public void CreateTreeRefusesWhileTheExpiryCheckFails()
        {
            var create = Host.Place<CreateTree_GUI>();
            Host.Set(create, 0, true);
            Host.Set(create, 1, 10);
            Host.Set(create, 2, false);
            create.ComputeData();
            Assert.NotEmpty(Host.Problems(create));
            Assert.Empty(Host.Out(create, 0));
        }
    }
}
