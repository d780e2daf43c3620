/*
 * Turns environment steps into stored transitions for a DQN agent, and can train and save that
 * agent. The agent comes in on a fixed input and goes out on the same output. The first time an
 * agent flagged New arrives, the hyperparameter inputs are read, a replay memory is attached and
 * the flag is cleared. After that, each solve needs a full transition. The transition is checked
 * against the agent's network, stored, and then optionally used for training and saving.
 */
using System;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.UIWidgets;
using Grasshopper.Kernel.Parameters;
using Pug.Neural_Networks;
using Pug.Agents;

namespace Pug.GUI
{
    /// <summary>
    /// @Brief Replay Memory Constructor
    /// </summary>
    public class DQN_ReplayMemory_GUI : GH_SwitcherComponent
    {
        public DQN_ReplayMemory_GUI() : base("DQN Replay Memory", "Replay memory", "Store environment transitions and train DQN neural network.", "Pug", "2. Agents")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This fixed Agent input takes DA index 0, so every unit input is read at one above
            // its position in the unit.
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "DQN Agent", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "DQN Agent", GH_ParamAccess.item);
        }
        protected override void RegisterEvaluationUnits(UIWidgets.EvaluationUnitManager mngr)
        {
            EvaluationUnit unit2 = new EvaluationUnit("ExtendableComponent", "ExtComp", "Extendable component", null);

            mngr.RegisterUnit(unit2);

            // State, Action, New State, Reward and Done are unit inputs 0 to 4, read at DA indices
            // 1 to 5.
            unit2.RegisterInputParam(new Param_Pug(), "State", "S", "State Tensor", GH_ParamAccess.item);
            unit2.RegisterInputParam(new Param_Integer(), "Action", "A", "Chosen Action", GH_ParamAccess.item);
            unit2.RegisterInputParam(new Param_Pug(), "New State", "N", "New State Tensor", GH_ParamAccess.item);
            unit2.RegisterInputParam(new Param_Number(), "Reward", "R", "Game state reward", GH_ParamAccess.item);
            unit2.RegisterInputParam(new Param_Boolean(), "Done", "D", "Did the last aciton end the game?", GH_ParamAccess.item);

            GH_ExtendableMenu menu3 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu3.Name = "Transition";
            menu3.Expand();

            unit2.AddMenu(menu3);
            // The loop puts the five transition inputs into the expanded Transition menu.
            for (int i = 0; i <= 4; i++)
            {
                menu3.RegisterInputPlug(unit2.Inputs[i]);
            }

            unit2.RegisterInputParam(new Param_Boolean(), "Train", "Train", "Train agent?", GH_ParamAccess.item);

            unit2.RegisterInputParam(new Param_Boolean(), "Save", "Save", "Save agent?", GH_ParamAccess.item);

            // With path_idx at 7, the next three lines make Train (5), Save (6) and Path (7)
            // optional.
            unit2.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to save neural network weights", GH_ParamAccess.item); int path_idx = 7;
            unit2.Inputs[path_idx - 2].Parameter.Optional = true;
            unit2.Inputs[path_idx - 1].Parameter.Optional = true;
            unit2.Inputs[path_idx].Parameter.Optional = true;

            GH_ExtendableMenu menu = new GH_ExtendableMenu(1, "Extendable Menu");
            menu.Name = "Train and Save";
            menu.Collapse();

            unit2.AddMenu(menu);
            for (int i = 5; i <= path_idx; i++)
            {
                menu.RegisterInputPlug(unit2.Inputs[i]);
            }


            // The defaults given here match the fallback values in SolveInstance, which are used
            // when an input yields no data.
            unit2.RegisterInputParam(new Param_Integer(), "Batch Size", "Batch", "Batch size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(20));
            unit2.RegisterInputParam(new Param_Integer(), "Min size", "Min", "Minimum memory size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(100));
            unit2.RegisterInputParam(new Param_Integer(), "Max size", "Max", "Maximum memory size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(10000));
            unit2.RegisterInputParam(new Param_Number(), "Discount Factor", "Disc", "Discount Factor. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Number(0.99));
            unit2.RegisterInputParam(new Param_Integer(), "Epochs", "Epochs", "Epochs in training process. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(1));
            unit2.RegisterInputParam(new Param_Integer(), "Update target", "Target", "Update period of target network. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(25));
            // Index 8 is Batch Size, and hyper_idx + 5 = 13 is Update target, so all six
            // hyperparameters become optional.
            int hyper_idx = 8;
            unit2.Inputs[hyper_idx].Parameter.Optional = true;
            unit2.Inputs[hyper_idx + 1].Parameter.Optional = true;
            unit2.Inputs[hyper_idx + 2].Parameter.Optional = true;
            unit2.Inputs[hyper_idx + 3].Parameter.Optional = true;
            unit2.Inputs[hyper_idx + 4].Parameter.Optional = true;
            unit2.Inputs[hyper_idx + 5].Parameter.Optional = true;
            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(2, "Extendable Menu");
            menu2.Name = "Hyperparameters";
            menu2.Collapse();

            unit2.AddMenu(menu2);
            for (int i = hyper_idx; i <= hyper_idx + 5; i++)
            {
                menu2.RegisterInputPlug(unit2.Inputs[i]);
            }

        }

        protected override void SolveInstance(IGH_DataAccess DA, UIWidgets.EvaluationUnit unit)
        {
            GH_Pug ip = new GH_Pug();
            DA.GetData(0, ref ip);
            if (!DA.GetData(0, ref ip))
                return;

            // The cast assumes the Agent input holds a DQNAgent, and a null value ends the solve.
            Pug.Agents.DQNAgent agent = (Pug.Agents.DQNAgent)ip.Value;
            if (agent == null)
                return;


            // Hyperparameters are read only for a New agent, each at its unit index plus one. For
            // example, Batch Size (unit 8) is read at 9 and Update target (unit 13) at 14.
            if (agent.New)
            {
                int min_size = 100; DA.GetData(10, ref min_size);
                int batch_size = 20; DA.GetData(9, ref batch_size);
                int max_size = 10000; DA.GetData(11, ref max_size);
                int epochs = 1; DA.GetData(13, ref epochs);
                agent.Epochs = epochs;
                int update_target_every = 25; DA.GetData(14, ref update_target_every);
                double discount_factor = 0.99; DA.GetData(12, ref discount_factor);
                agent.Discount = discount_factor;
                agent.UpdateTargetEvery = update_target_every;
                // The arguments go in the order minimum, maximum, batch size. With the defaults
                // that is ReplayMemory(100, 10000, 20).
                agent.ReplayMemory = new ReplayMemory(min_size, max_size, batch_size);
                // Clearing New means later changes to the hyperparameters have no effect on this
                // agent.
                agent.New = false;
            } else if(agent.ReplayMemory == null)
            {
                // An agent that is not New and has no memory produces no output.
                return;
            }

            GH_Pug ip2 = new GH_Pug();
            // Every transition input is required, and a missing one ends the solve without output.
            if (!DA.GetData(1, ref ip2))  return;
            Pug.Neural_Networks.Tensor input = (Pug.Neural_Networks.Tensor)ip2.Value;

            int chosen_action = 0;
            if (!DA.GetData(2, ref chosen_action))  return;

            GH_Pug ip3 = new GH_Pug();
            if (!DA.GetData(3, ref ip3))  return;
            Pug.Neural_Networks.Tensor new_state = (Pug.Neural_Networks.Tensor)ip3.Value;

            double reward = 0;
            if (!DA.GetData(4, ref reward))  return;

            bool done = false;
            if (!DA.GetData(5, ref done))  return;


            string message = "";
            // The model network is checked against the incoming state before anything is stored.
            if (!Pug.Agents.DQNAgent.CheckANN(agent.ModelNetwork, input, out message))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }
            // The shapes are compared element by element, so [4] against [4] passes but [4]
            // against [1, 4] fails, even though both hold four values.
            if(!input.Shape.SequenceEqual(new_state.Shape))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "State Tensor and New State Tensor have different shapes!");
                return;
            }

            // Only the raw state arrays are kept, together with the action, reward and done flag.
            Pug.Agents.Transition transition = new Pug.Agents.Transition(input.Array, new_state.Array, chosen_action, reward, done);
            // The memory is updated before the batch is drawn, so the newest transition can take
            // part in this training step.
            agent.ReplayMemory.Update(transition);

            bool train = false;
            DA.GetData(6, ref train);
            if (train == true)
            {
                // A null batch skips training for this solve.
                Transition[] trainingBatch = agent.ReplayMemory.GetBatch();
                if (trainingBatch != null)
                {
                    agent.Train(trainingBatch);
                }
            }

            bool save = false;
            // Saving needs Save to be true and a Path, and a missing path only raises an error
            // message.
            if (DA.GetData(7, ref save) && save)
            {
                string path = "";
                if (DA.GetData(8, ref path))
                {
                    agent.Save(path);
                } else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Some parameters missing to save file.");
                }
            }
            
            // The agent is output even when training or saving was skipped.
            DA.SetData(0, agent);
        }
        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.Plugin_Symbols_222_2;

        public override Guid ComponentGuid => new Guid("fd4e0a0b-c11b-4545-b256-4d777e759bcf");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
