using System;
using System.Collections.Generic;
using System.Linq;

namespace Pug.MCTS
{
    /// <summary>
    /// A node of the search tree: a game state, the actions not yet tried from it, and the
    /// reward statistics gathered through it.
    /// </summary>
    public class Node
    {
        private static readonly Random random = new Random();

        public object State { get; set; }
        public Node Parent { get; set; }
        public List<Node> Children { get; set; }
        public Stack<List<int>> UntriedActions { get; set; }
        public bool IsTerminalNode { get; set; }
        public double Reward { get; set; }

        /// <summary>Total reward backpropagated through this node.</summary>
        public double Q { get; set; }

        /// <summary>Visit count.</summary>
        public int N { get; set; }

        public Node(object state, Node parent)
        {
            State = state;
            Parent = parent;
            Children = new List<Node>();
            UntriedActions = new Stack<List<int>>();
        }

        public IEnumerable<List<int>> GetUntriedActions()
        {
            return UntriedActions;
        }

        public bool IsFullyExpanded()
        {
            return UntriedActions.Count == 0;
        }

        /// <summary>
        /// Takes an untried action and adds a child for it; the child's state arrives on the next
        /// solve.
        /// </summary>
        public Node Expand(out List<int> action)
        {
            action = UntriedActions.Pop();
            var child = new Node(new List<object>(), this);
            Children.Add(child);
            return child;
        }

        public List<int> RolloutPolicy(List<List<int>> actions)
        {
            return actions[random.Next(actions.Count)];
        }

        /// <summary>
        /// UCT: the child with the highest mean reward plus c * sqrt(ln N / n); unvisited children
        /// come first.
        /// </summary>
        public Node BestChild(double c)
        {
            var best = Children.FirstOrDefault(child => child.N == 0)
                ?? Children.OrderByDescending(child => child.Q / child.N + c * Math.Sqrt(Math.Log(N) / child.N)).First();
            // A node shared with another parent is reached from this one now, so a pass's rewards
            // climb back through this node.
            best.Parent = this;
            return best;
        }

        /// <summary>
        /// Adds the reward and one visit to this node and each ancestor up to the root.
        /// </summary>
        public void Backpropagate(double reward)
        {
            N++;
            Q += reward;
            Parent?.Backpropagate(reward);
        }
    }
}
