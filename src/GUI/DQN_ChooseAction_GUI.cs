/*
 * Lets a Grasshopper definition ask a DQNAgent for one action. The agent, a state Tensor and an
 * exploration rate come in; the tensor's NDArray and the rate go to the agent's GetAction, and the
 * returned integer is the single output. Nothing is kept between solves, so each recomputation
 * asks the agent again.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.Agents;
using Pug.UIWidgets;
using Pug.Neural_Networks;


namespace Pug.GUI
{
    public class DQN_ChooseAction_GUI : GH_Component
    {
        public DQN_ChooseAction_GUI()
          : base("DQN Choose Action", "Action", "DQN Agent takes action", "Pug", "2. Agents")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "DQN Agent", "A", "DQN Agent", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Pug(), "State", "S", "State Tensor", GH_ParamAccess.item);
            pManager.AddNumberParameter("ε", "ε", "Epsilon for ε-greedy exploration policy", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Action", "A", "Action integer", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double epsilon = 0;
            int action = 0;

            // Get data
            GH_Pug agent_goo = new GH_Pug();
            DA.GetData(0, ref agent_goo);
            // A value that is not a DQNAgent makes this cast throw, while a null value gives a
            // null agent.
            DQNAgent agent = (DQNAgent)agent_goo.Value;

            GH_Pug state_goo = new GH_Pug();
            // The single & evaluates all three reads even when the agent is null. With an agent
            // but a missing state or epsilon, the output is still set and carries action 0.
            if (agent != null & DA.GetData(1, ref state_goo) & DA.GetData(2, ref epsilon))
            {
                var state_tensor = (Tensor)state_goo.Value;
                Tensorflow.NumPy.NDArray state = state_tensor.Array;
                action = agent.GetAction(state, epsilon);
            }else if(agent == null)
            {
                // Without an agent the output is left unset rather than set to 0.
                return;
            }

            // Set data
            DA.SetData(0, action);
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
            get { return new Guid("e81b4a98-3cc1-4b0d-a53a-8b8b3703e388"); }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.tertiary; }
    }
}
