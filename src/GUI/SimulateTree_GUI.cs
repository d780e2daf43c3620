/*
 * Advances a Monte Carlo tree search by one step each time the component solves, so the tree moves
 * forward through repeated solves. Each solve stores the state, untried actions, terminal flag and
 * reward reported for the current node. It then walks the tree until one new node is created,
 * either by expanding a node or by a rollout step. It outputs the tree, the state of the new
 * node's parent and the action to apply to it. The tree object and its counters carry over between
 * solves; the done output turns true once the iteration count reaches NumberOfSimulations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Pug.MCTS;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace Pug.GUI
{
    public class SimulateTree_GUI : GH_Component
    {
        
        public SimulateTree_GUI() : base("Simulate Tree", "STree", "Simulate MCTS Tree", "Pug", "4. MCTS")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "Tree", "MCTS", GH_ParamAccess.item);
            pManager.AddIntegerParameter("S", "State", "State", GH_ParamAccess.list);
            pManager.AddIntegerParameter("A", "Actions", "Possible actions", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("T", "Terminal State", "Terminal State", GH_ParamAccess.item);
            pManager.AddNumberParameter("R", "Reward", "Add reward in case of terminal state", GH_ParamAccess.item);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "Tree", "MCTS", GH_ParamAccess.item);
            pManager.AddIntegerParameter("PS", "Parent State", "State", GH_ParamAccess.list);
            pManager.AddIntegerParameter("A", "Action", "Selected action", GH_ParamAccess.list);
            pManager.AddBooleanParameter("D", "done", "Tree simulation completed", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Tree tree = null;
            if (!DA.GetData(0, ref tree)) return;
            List<object> state = new List<object>();
            DA.GetDataList(1, state);

            // The reported state is written into the current node unless the tree is sequence
            // independent and has already seen this state; in that case only rollout mode is
            // turned off.
            if (!tree.SequenceIndependent || !tree.CheckIfExistingState(state))
            {
                tree.CurrentNode.State = state;
                DA.GetDataTree(2, out GH_Structure<GH_Integer> untriedActionsGH);
                // The action tree becomes a stack with one list of integers per branch.
                tree.CurrentNode.UntriedActions = ToNestedList(untriedActionsGH);

                bool terminalState = false;
                DA.GetData(3, ref terminalState);
                tree.CurrentNode.IsTerminalNode = terminalState;
                double reward = 0;
                DA.GetData(4, ref reward);
                tree.CurrentNode.Reward = reward;

                // In sequence-independent mode each new state is recorded with its node, so later
                // solves can recognise it in CheckIfExistingState.
                if (tree.SequenceIndependent)
                {
                    tree.States.Add(state, tree.CurrentNode);
                }
            }
            else
            {
                tree.RolloutMode = false;
            }
            
            // Perform simulation steps required
            List<int> selectedAction = new List<int>();
            // Each pass either breaks after creating one child, which hands an action back, or
            // descends one level through a fully expanded node and loops again.
            while (tree.CurrentIteration < tree.NumberOfSimulations)
            {
                // If current node is terminal, add reward and restart from root
                if (tree.CurrentNode.IsTerminalNode)
                {
                    tree.CurrentNode.Backpropagate(tree.CurrentNode.Reward);
                    tree.CurrentNode = tree.Root;
                    tree.RolloutMode = false;
                }

                // Execute rollout policy if on rollout mode
                if (tree.RolloutMode)
                {
                    // In rollout mode the next action comes from the rollout policy, and a child
                    // with an empty state is added. Its real state arrives with the next solve.
                    List<List<int>> actions = tree.CurrentNode.GetUntriedActions().ToList();
                    selectedAction = tree.CurrentNode.RolloutPolicy(actions);

                    Node node = new Node(new List<object>(), tree.CurrentNode);
                    tree.CurrentNode.Children.Add(node);

                    actions.Remove(selectedAction);
                    // The untried actions are rebuilt as a stack from what remains after the
                    // chosen action is removed.
                    tree.CurrentNode.UntriedActions = new Stack<List<int>>(actions.ToArray());
                    tree.CurrentNode = node;
                    tree.CurrentIteration++;
                    break;
                }

                // If node is not fully expanded, create new child
                if (!tree.CurrentNode.IsFullyExpanded())
                {
                    // Expand returns the new child and the action that leads to it, and rollout
                    // mode then continues from that child in later solves.
                    tree.CurrentNode = tree.CurrentNode.Expand(out selectedAction);
                    tree.CurrentIteration++;
                    tree.RolloutMode = true;
                    break;
                }

                // If node is fully expanded, select best child
                else
                {
                    // A fully expanded node is passed through without breaking, so the loop keeps
                    // descending in the same solve.
                    tree.CurrentNode = tree.CurrentNode.BestChild(1.4);
                    tree.CurrentIteration++;
                }
            }
            DA.SetData(0, tree);
            // The parent of the new current node is the node whose state the selected action
            // applies to.
            List<object> parentState = (List<object>)tree.CurrentNode.Parent.State;
            DA.SetDataList(1,parentState);
            DA.SetDataList(2, selectedAction);
            // When the iteration count has already reached the limit, the loop does not run and
            // selectedAction stays empty.
            DA.SetData(3, tree.CurrentIteration >= tree.NumberOfSimulations);
        }

        protected override System.Drawing.Bitmap Icon =>
            Properties.Resources.Plugin_Symbols_222_8;

        public override Guid ComponentGuid =>
            new Guid("cece0b67-8ff5-4151-9801-8f942c3f0215");

        /// <summary>
        /// Each branch of the Grasshopper tree becomes one list of integers. Building a Stack from
        /// the array pushes them in order, so the last branch is popped first: for branches {0},
        /// {1}, {2}, the list from {2} comes out first.
        /// </summary>
        private Stack<List<int>> ToNestedList(GH_Structure<GH_Integer> gh_tree)
        {
            List<List<int>> list = new List<List<int>>();
            foreach (var branch in gh_tree.Branches)
            {
                list.Add(branch.Select(x => x.Value).ToList());
            }

            return new Stack<List<int>>(list.ToArray());
        }
    }
}
