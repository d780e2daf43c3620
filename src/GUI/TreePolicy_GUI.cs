/*
 * Reads the result of a finished search by walking down the tree from the root. At each step it
 * moves to the child with the highest Q. It stops at a terminal node, at a node without children,
 * or after the given number of steps, and outputs that node's state.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;
using System.Linq;
using Pug.MCTS;

namespace Pug.GUI
{
    public class TreePolicy_GUI : GH_Component
    {
        public TreePolicy_GUI() : base("Tree Policy", "TPolicy", "Returns node to be analyzed according to tree policy", "Pug", "4. MCTS")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("T", "Tree", "MCTS", GH_ParamAccess.item);
            pManager.AddIntegerParameter("N", "Iterations", "Number of Iterations", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("S", "state", "state", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Tree tree = null;
            if (!DA.GetData(0, ref tree)) return;

            // With no N connected, the limit is effectively unbounded, so the walk continues until
            // it reaches a terminal node or a leaf.
            int iterations = Int32.MaxValue;
            DA.GetData(1, ref iterations);

            int i = 0;
            var node = tree.Root;
            // Each pass goes one level deeper, so the returned node is at depth min(N, stopping
            // depth). For example, N = 2 returns a grandchild of the root unless the walk stops
            // earlier, and N = 0 returns the root's own state.
            while (i < iterations)
            {
                // The choice is greedy: it uses Q alone, with no exploration term.
                node = node.Children.OrderByDescending(child => child.Q).First();

                // The walk stops before moving past a terminal node or a node with no children, so
                // that node's state is the one output.
                if (node.IsTerminalNode || node.Children.Count == 0)
                    break;

                i++;
            }

            // The stored state is cast back to the object list that SimulateTree_GUI wrote into
            // each node.
            DA.SetDataList(0, (List<object>)node.State);
        }

        protected override System.Drawing.Bitmap Icon =>
            Properties.Resources.Plugin_Symbols_222_7;

        public override Guid ComponentGuid =>
            new Guid("ee135fc3-7ba4-4e90-94dd-76bf16a5f0dc");
    }
}
