/*
 * Adds environment transitions to a DQNAgent_OLD's replay memory and, at the end of an episode,
 * trains the agent on a sampled batch and can save its weights. The agent arrives on the
 * component's fixed input, and every other input comes from one evaluation unit grouped into three
 * menus. The first solve with a new agent builds its ReplayMemory_OLD from the size inputs. Later
 * solves each add one transition, train only when Train and Done are both true, and save when Save
 * is true. The agent, changed in place, is passed on so the next step of the loop can use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

using Rhino.Geometry;

using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Pug.Utilities;
using Pug.Agents;
using Pug.UIWidgets;

namespace Pug.GUI
{
    public class DQN_ReplayMemory_GUI_OBSOLETE : GH_SwitcherComponent
    {
        public DQN_ReplayMemory_GUI_OBSOLETE()
          : base("Replay Memory", "Replay memory", "Store environment transitions and train DQN neural network.", "Pug", "Agents")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "DQN Agent", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "DQN Agent", GH_ParamAccess.item);
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // All transition, training and hyperparameter inputs live on this single unit.
            // SolveInstance reads each one at its unit index plus one, because the agent input
            // occupies index 0.
            EvaluationUnit unit = new EvaluationUnit("ExtendableComponent", "ExtComp", "Extendable component");
            mngr.RegisterUnit(unit);

            unit.RegisterInputParam(new Param_Number(), "State", "S", "Game state", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Action", "A", "Chosen Action", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Number(), "New state", "N", "New game state", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Number(), "Reward", "R", "Game state reward", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Boolean(), "Done", "D", "did the last aciton end the game?", GH_ParamAccess.item);

            GH_ExtendableMenu transition = new GH_ExtendableMenu(0, "Extendable Menu");
            transition.Name = "Transition";
            transition.Expand();
            unit.AddMenu(transition);
            // Unit inputs 0 to 4 (State, Action, New state, Reward, Done) form the Transition
            // menu, which starts expanded. Inserting or reordering inputs above this point would
            // shift every index used in SolveInstance.
            for (int i = 0; i <= 4; i++)
            {
                transition.RegisterInputPlug(unit.Inputs[i]);
            }

            unit.RegisterInputParam(new Param_Boolean(), "Train", "Train", "Train agent?", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Boolean(), "Save", "Save", "Save agent?", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_String(), "Name", "Name", "File name", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to save neural network weights", GH_ParamAccess.item);
            unit.Inputs[5].Parameter.Optional = true;
            unit.Inputs[6].Parameter.Optional = true;
            unit.Inputs[7].Parameter.Optional = true;
            unit.Inputs[8].Parameter.Optional = true;

            GH_ExtendableMenu TrainAndSave = new GH_ExtendableMenu(1, "Extendable Menu");
            TrainAndSave.Name = "Train and Save";
            TrainAndSave.Collapse();
            unit.AddMenu(TrainAndSave);
            for (int i = 5; i <= 8; i++)
            {
                TrainAndSave.RegisterInputPlug(unit.Inputs[i]);
            }

            // These defaults match the fallback values in SolveInstance: batch 20, minimum 100,
            // maximum 10000, discount 0.99, learning rate 0.01, one epoch and a target update
            // every 25.
            unit.RegisterInputParam(new Param_Integer(), "Batch Size", "Batch", "Batch size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(20));
            unit.RegisterInputParam(new Param_Integer(), "Min size", "Min", "Minimum memory size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(100));
            unit.RegisterInputParam(new Param_Integer(), "Max size", "Max", "Maximum memory size. Only used when replay memory is reset.", GH_ParamAccess.item, new GH_Integer(10000));
            unit.RegisterInputParam(new Param_Number(), "Discount Factor", "Disc", "Discount Factor. ", GH_ParamAccess.item, new GH_Number(0.99));
            unit.RegisterInputParam(new Param_Number(), "Learning Rate", "LR", "Learning Rate", GH_ParamAccess.item, new GH_Number(0.01));
            unit.RegisterInputParam(new Param_Integer(), "Epochs", "Epochs", "Epochs in training process", GH_ParamAccess.item, new GH_Integer(1));
            unit.RegisterInputParam(new Param_Integer(), "Update target", "Target", "Update period of target network", GH_ParamAccess.item, new GH_Integer(25));
            // Every hyperparameter is optional, so leaving them unconnected does not block the
            // solve.
            unit.Inputs[9].Parameter.Optional = true;
            unit.Inputs[10].Parameter.Optional = true;
            unit.Inputs[11].Parameter.Optional = true;
            unit.Inputs[12].Parameter.Optional = true;
            unit.Inputs[13].Parameter.Optional = true;
            unit.Inputs[14].Parameter.Optional = true;
            unit.Inputs[15].Parameter.Optional = true;

            GH_ExtendableMenu hyperparameters = new GH_ExtendableMenu(2, "Extendable Menu");
            hyperparameters.Name = "Hyperparameters";
            hyperparameters.Collapse();
            unit.AddMenu(hyperparameters);
            for (int i = 9; i <= 15; i++)
            {
                hyperparameters.RegisterInputPlug(unit.Inputs[i]);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            var goo = new GH_Pug(); 
            DA.GetData(0, ref goo);
            if (!DA.GetData(0, ref goo)) { return; }
            var agent = (DQNAgent_OLD)goo.Value; //agent

            // A new agent gets its replay memory here, once. Min, batch and max are read from
            // inputs 11, 10 and 12, and New is then cleared, so later changes to those three
            // inputs have no effect until the agent is new again.
            if (agent.New)
            {
                int min = 100;
                DA.GetData(11, ref min);
                int batch = 20;
                DA.GetData(10, ref batch);
                int max = 10000;
                DA.GetData(12, ref max);
                agent.ReplayMemory = new ReplayMemory_OLD(min, max, batch);
                agent.New = false;
            }
            else if (agent.ReplayMemory == null || agent == null)
            {
                return;
            }

            var state = new List<double>();
            // All five transition inputs are required; a missing one ends the solve before
            // anything is stored.
            if (!DA.GetDataList(1, state)) { return; }

            int action = 0;
            if (!DA.GetData(2, ref action)) { return; }

            var new_state = new List<double>();
            if (!DA.GetDataList(3, new_state)) { return; }

            double reward = 0;
            if (!DA.GetData(4, ref reward)) { return; }

            bool done = false;
            if (!DA.GetData(5, ref done)) { return; }

            //setup transition
            float[] s = state.Select(x => (float)x).ToArray();
            float[] ns = new_state.Select(x => (float)x).ToArray();
            var trans = new Transition_OLD(s, ns, action, reward, done);
            // Every solve that gets this far hands exactly one transition to Update, so each
            // recomputation of the loop records one step.
            agent.ReplayMemory.Update(trans);

            bool train = false;
            DA.GetData(6, ref train);

            // Training runs only on the step that ends an episode (Train and Done both true); on
            // other steps only the transition is stored.
            if (train & done)
            {
                double discount = 0.99;
                DA.GetData(13, ref discount);
                agent.Discount = discount;

                double lr = 0.01;
                // The model is recompiled with the learning rate only when a value is read.
                // Discount, epochs and target period are assigned on every training step and fall
                // back to the local defaults when a read fails.
                if (DA.GetData(14, ref lr))
                {
                    agent.CompileModel((float)lr);
                }

                int epochs = 1;
                DA.GetData(15, ref epochs);
                agent.Epochs = epochs;

                int target_update = 25;
                DA.GetData(16, ref target_update);
                agent.UpdateTargetEvery = target_update;

                //latest hyperparameters
                Transition_OLD[] b = agent.ReplayMemory.GetBatch();
                // A null batch skips both training and the TrainingCounter increment.
                if (b is not null)
                {
                    agent.Train(b);
                    agent.TrainingCounter++;
                }
            }

            bool save = false;
            // Saving needs Save to be read and true, followed by a path and a name; because of &&,
            // the name is read only after the path read succeeds.
            if (DA.GetData(7, ref save))
            {
                if (save)
                {
                    string name = "";
                    string path = "";
                    if (DA.GetData(9, ref path) && DA.GetData(8, ref name))
                    {
                        // The file path joins path, "//", name and ".hd5", e.g. path weights and
                        // name run1 give weights//run1.hd5.
                        agent.Save(path + "//" + name + ".hd5");
                    }
                    else
                    {
                        // A true Save with a missing path or name raises a warning but still
                        // outputs the agent.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some parameters missing to save file.");
                    }
                }
            }

            DA.SetData(0, agent);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Plugin_Symbols_222_2;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("0c3f18fc-4652-4551-9832-b07518b7124e"); }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.hidden; }
    }
}
