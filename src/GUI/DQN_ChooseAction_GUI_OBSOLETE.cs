/*
 * Older action component for DQNAgent_OLD. It takes the state as a plain list of numbers, converts
 * it to floats, asks the agent for an ε-greedy action and outputs both the incoming agent and the
 * action. Hidden exposure keeps it off the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.Agents;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class DQN_ChooseAction_GUI_OBSOLETE : GH_Component
    {
        public DQN_ChooseAction_GUI_OBSOLETE()
          : base("Action", "Action DQN Agent", "DQN Agenttakes action", "Pug", "Agents")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "DQN Agent", "A", "DQN Agent", GH_ParamAccess.item);
            pManager.AddNumberParameter("State", "S", "Environment state", GH_ParamAccess.list);
            pManager.AddNumberParameter("ε", "ε", "Epsilon for ε-greedy exploration policy", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "DQN Agent", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Action", "A", "Action integer", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> S = new List<double>();

            double epsilon = 0;
            int action = 0;

            // Get data
            GH_Pug agent_goo = new GH_Pug();
            DA.GetData(0, ref agent_goo);
            DQNAgent_OLD agent = (DQNAgent_OLD)agent_goo.Value;
            
            // There is no early return here: if any read fails or the agent is null, the agent
            // output gets whatever was read and the action output gets 0.
            if (agent != null & DA.GetDataList(1, S) & DA.GetData(2, ref epsilon))
            {
                // Each double is narrowed to float, e.g. the list [0.5, 2.25] becomes {0.5f,
                // 2.25f}; values beyond float range become infinity.
                float[] state = S.Select(x => (float)x).ToArray();
                action = agent.GetAction(state, epsilon);
            }

            // Set data
            DA.SetData(0, agent);
            DA.SetData(1, action);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Plugin_Symbols_222_3;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5d04695e-9c27-4bbf-b3bf-aff68a1cf33d"); }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.hidden; }
    }
}
