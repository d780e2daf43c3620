using System.Collections.Generic;
using System.Linq;

namespace Pug.MCTS
{
    /// <summary>
    /// A Monte Carlo search tree driven one step per solve by Simulate Tree.
    /// </summary>
    public class Tree
    {
        public Node Root { get; set; }
        public Node CurrentNode { get; set; }
        public int NumberOfSimulations { get; set; }
        public bool SequenceIndependent { get; set; }
        public int CurrentIteration { get; set; }
        public bool RolloutMode { get; set; }

        /// <summary>The states seen, each with its node.</summary>
        public Dictionary<List<object>, Node> States { get; set; }

        public Tree(Node root, int numberOfSimulations, bool sequenceIndependent)
        {
            Root = root;
            CurrentNode = root;
            NumberOfSimulations = numberOfSimulations;
            SequenceIndependent = sequenceIndependent;
            States = new Dictionary<List<object>, Node>();
        }

        /// <summary>
        /// Looks the state up among the states seen (in any order of its moves when the tree is
        /// sequence independent). A stored node found takes the current node's place under its
        /// parent, takes that parent as its own and becomes the current node.
        /// </summary>
        public bool CheckIfExistingState(List<object> state)
        {
            var key = Moves(state);
            foreach (var entry in States)
            {
                if (!Moves(entry.Key).SequenceEqual(key))
                {
                    continue;
                }
                var node = entry.Value;
                var parent = CurrentNode.Parent;
                if (node != CurrentNode && parent != null)
                {
                    parent.Children[parent.Children.IndexOf(CurrentNode)] = node;
                    node.Parent = parent;
                }
                CurrentNode = node;
                return true;
            }
            return false;
        }

        private IEnumerable<string> Moves(List<object> state)
        {
            var moves = state.Select(move => move.ToString());
            return SequenceIndependent ? moves.OrderBy(move => move) : moves;
        }
    }
}
