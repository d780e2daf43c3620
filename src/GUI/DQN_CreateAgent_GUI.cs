/*
 * Builds a DQN agent and hands it downstream, keeping it in a field so that it survives between
 * solves. Each solve first passes a license check and needs the Reset input. The agent can come
 * from an explicit network or from layer sizes. When Reset is true, a new agent is built from the
 * network if one is connected, otherwise from the sizes, and weights are loaded if a path is
 * given. That solve then returns with no output. When Reset is false, the stored agent is output
 * unchanged.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.UIWidgets;
using Grasshopper.Kernel.Parameters;
using Pug.Neural_Networks;

namespace Pug.GUI
{
    /// <summary>
    /// @brief DQN Agent Constructor
    /// </summary>
    public class DQN_CreateAgent_GUI : GH_SwitcherComponent
    {
        // Handling Agent as a field to store it when loaded.
        
        private Pug.Agents.DQNAgent dqn_agent;
        public DQN_CreateAgent_GUI() : base("DQN Agent", "DQN", "Create DQN Agent", "Pug", "2. Agents")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The one output carries whatever dqn_agent holds at the time, and that can be null
            // before any reset.
            pManager.AddParameter(new Param_Pug(), "A", "Agent", "DQN Agent", GH_ParamAccess.item);
        }
        protected override void RegisterEvaluationUnits(UIWidgets.EvaluationUnitManager mngr)
        {
            EvaluationUnit unit2 = new EvaluationUnit("ExtendableComponent", "ExtComp", "A Test Component", null);

            mngr.RegisterUnit(unit2);

            // Reset is the only required input, and SolveInstance reads it at index 0.
            unit2.RegisterInputParam(new Param_Boolean(), "Reset", "R", "True or false", GH_ParamAccess.item);
            
            // The index literals follow registration order (Input 1, Output 2, Hidden 3, ANN 4,
            // Path 5), and SolveInstance reads DA by these same numbers.
            unit2.RegisterInputParam(new Param_Integer(), "Input", "I", "Size of Input layer", GH_ParamAccess.item); int input_size_idx = 1;
            unit2.Inputs[input_size_idx].Parameter.Optional = true;
            
            unit2.RegisterInputParam(new Param_Integer(), "Output", "O", "Size of Output layer", GH_ParamAccess.item); int output_size_idx = 2;
            unit2.Inputs[output_size_idx].Parameter.Optional = true;
            
            unit2.RegisterInputParam(new Param_Integer(), "Hidden", "H", "Size of Hidden layer", GH_ParamAccess.list); int hidden_size_idx = 3;
            unit2.Inputs[hidden_size_idx].Parameter.Optional = true;

            unit2.RegisterInputParam(new Param_Pug(), "ANN", "ANN", "Explicitly defined Neural Network. The number of actions is equivalent to the number of units in the last dense layer.", GH_ParamAccess.item); int ann_idx = 4;
            unit2.Inputs[ann_idx].Parameter.Optional = true;

            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu2.Name = "Explicit ANN";
            menu2.Expand();

            unit2.AddMenu(menu2);
            // The loop runs exactly once, so only the ANN input is placed under this menu.
            for (int i = ann_idx; i <= ann_idx; i++)
            {
                menu2.RegisterInputPlug(unit2.Inputs[i]);
            }

            // Path is registered after menu2 has been filled, so it goes into the Load menu and
            // not the ANN menu.
            unit2.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to load neural network weights", GH_ParamAccess.item);
            int path_idx = 5;
            unit2.Inputs[path_idx].Parameter.Optional = true;

            GH_ExtendableMenu menu3 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu3.Name = "Load";
            menu3.Expand();

            unit2.AddMenu(menu3);
            for (int i = path_idx; i <= path_idx; i++)
            {
                menu3.RegisterInputPlug(unit2.Inputs[i]);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, UIWidgets.EvaluationUnit unit)
        {
            string message = "";
            // The license check runs before any input is read, and a failure stops the solve with
            // its message.
            bool checkExpirationDate = Pug.Utilities.License.CheckExpirationDate(OnPingDocument().FilePath, out message);
            if (!checkExpirationDate)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }

            bool reset = false;
            // Without a Reset value the solve ends silently, so nothing is built or output.
            if (!DA.GetData(0, ref reset))
                return;


            int input_size = 0;
            int output_size = 0;

            // ANN

            GH_Pug ip2 = new GH_Pug();
            // A connected ANN takes precedence: it is validated with CheckANN and a null state,
            // and the Input and Output sizes are then not required.
            if (DA.GetData(4, ref ip2))
            {
                Pug.Neural_Networks.ANN ann = (Pug.Neural_Networks.ANN)ip2.Value;

                message = "";
                if (!Pug.Agents.DQNAgent.CheckANN(ann, null, out message))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                    return;
                }
            }
            else if (!DA.GetData(1, ref input_size) || !DA.GetData(2, ref output_size))
            {
                // This is reached only when there is no ANN and at least one of Input or Output is
                // missing.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough data to create DQN agent. Provide either input and output size or explicit ANN.");
                return;
            }
            // On reset the agent is rebuilt and the method returns before SetData, so the new
            // agent appears only on a later solve with Reset false.
            if (reset)
            {
                if (DA.GetData(4, ref ip2))
                {
                    Pug.Neural_Networks.ANN ann = (Pug.Neural_Networks.ANN)ip2.Value;

                    dqn_agent = new Pug.Agents.DQNAgent(ann);
                } else if (DA.GetData(1, ref input_size) && DA.GetData(2, ref output_size))
                {
                    // Hidden sizes are optional, and the list stays empty when nothing is
                    // connected.
                    List<int> hidden_size = new List<int>();
                    DA.GetDataList(3, hidden_size);

                    // For example, Input 4, Hidden [16, 16] and Output 2 give DQNAgent(4, [16,
                    // 16], 2, "DQN").
                    dqn_agent = new Agents.DQNAgent(input_size, hidden_size, output_size, "DQN");
                }
                string path = "";
                // Weights are loaded into the freshly built agent only when a path is given.
                if (DA.GetData(5, ref path))
                {
                    dqn_agent.Load(path);
                }

                return;
            }

            DA.SetData(0, dqn_agent);

        }
        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.Plugin_Symbols_222_1;

        public override Guid ComponentGuid => new Guid("0c97a65f-5cdd-4600-9c20-d9ecb21a6328");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
