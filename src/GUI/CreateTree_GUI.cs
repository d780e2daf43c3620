/*
 * Builds and hands out an MCTS Tree that is kept in the _mcts field between solves. Each solve
 * first checks the license against the document's file path. It then reads the reset flag, the
 * simulation count and the sequence-independence flag. A true reset creates a fresh root and tree
 * and ends that solve with no output; a later solve with reset false outputs the stored instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Pug.MCTS;
using Pug.Utilities;
using Rhino.Geometry;

namespace Pug.GUI
{
    public class CreateTree_GUI : GH_Component
    {
        /// <summary>
        /// Null until a reset has run. It keeps its value across solves, which is how the tree
        /// built on reset reaches the output later.
        /// </summary>
        private Tree _mcts;
        public CreateTree_GUI() : base ("Create Tree", "CTree", "Create MCTS Tree", "Pug", "4. MCTS")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Reset", "R", "reset", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Simulations", "N", "Number of Simulations", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Sequence Independent", "SI", "The order of the moves of the state doesn't matter", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("T", "Tree", "MCTS", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string message = "";
            if (!License.CheckExpirationDate(OnPingDocument().FilePath, out message))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);
                return;
            }

            bool _reset = false;
            int n = 0;
            bool _si = false;


            // Any missing input stops the solve before the tree is touched.
            if (!DA.GetData(0, ref _reset)) return;
            if (!DA.GetData(1, ref n)) return;
            if (!DA.GetData(2, ref _si)) return;

            if (_reset)
            {
                // The root holds an empty move list and a null parent, and it also becomes the
                // tree's current node below.
                Node rootNode = new Node(new List<int>(), null);
                _mcts = new Tree(rootNode, n, _si);
                _mcts.CurrentNode = rootNode;
                return;
            }

            DA.SetData(0, _mcts);

        }

        protected override Bitmap Icon => Properties.Resources.Plugin_Symbols_222_9;

        public override Guid ComponentGuid
        {
            get { return new Guid("6b59a37f-b0a1-45a8-b6c3-4c2c87d55b43"); }
        }
    }
}
