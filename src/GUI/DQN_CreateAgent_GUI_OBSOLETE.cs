/*
 * Builds a DQNAgent_OLD from an input size, a list of hidden-layer sizes and an output size,
 * optionally loads stored weights from a path, and outputs the agent. Each solve builds a new
 * agent, so any upstream change replaces the previous one and whatever it had learned.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;

using Grasshopper.Kernel.Parameters;

using Pug.Agents;
using Pug.Utilities;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class DQN_CreateAgent_GUI_OBSOLETE : GH_Component

    {
        /// <summary>
        /// Holds the agent from the latest solve and is overwritten every time the three sizes are
        /// read.
        /// </summary>
        private DQNAgent_OLD dqn_agent;

        public DQN_CreateAgent_GUI_OBSOLETE()
          : base("DQN", "Create DQN Agent", "Create DQN Agent", "Pug", "Agents")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Input", "I", "Size of Input layer", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Hidden", "H", "Size of Hidden layer", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Output", "O", "Size of Output layer", GH_ParamAccess.item);
            Param_FilePath dir = new Param_FilePath();
            pManager.AddParameter(dir, "Path", "P", "Directory Path to load neural network weights", GH_ParamAccess.item);
            pManager[3].Optional = true; //custom path optional

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "A", "Agent", "DQN Agent", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int input = 0;
            // The three sizes are required; if any is missing, the solve stops before an agent is
            // built and the output stays empty.
            if (!DA.GetData(0, ref input)) { return; }

            var hidden = new List<int>();
            if (!DA.GetDataList(1, hidden)) { return; }

            int output = 0;
            if (!DA.GetData(2, ref output)) { return; }

            GHWriter.Activate = true;
            // The hidden list is passed as given, e.g. input 4, hidden [16, 16] and output 2 give
            // DQNAgent_OLD(4, [16, 16], 2).
            dqn_agent = new DQNAgent_OLD(input, hidden, output);

            var path = "";
            // The path input is optional; when it is present, Load runs on the freshly built agent
            // after construction.
            if (DA.GetData(3, ref path))
            {
                dqn_agent.Load(path);
            }
            DA.SetData(0, dqn_agent);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Plugin_Symbols_222_1;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("111c4049-7d74-45bc-a5d2-6a19f918c258"); }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.hidden; }
    }
}
