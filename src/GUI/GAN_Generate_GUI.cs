/*
 * Produces output from a trained GAN agent given a latent input tensor. After a license check, it
 * keeps its own GANAgent built from the incoming agent. That copy is rebuilt only when the
 * incoming agent is not Equal to it. The copy must hold trained generator models, and the tensor
 * size must equal its latent dimension. Weights from an optional path are then loaded into the
 * copy, and its prediction is output.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.UIWidgets;
using Pug.Neural_Networks;

namespace Pug.GUI
{
    /// <summary>
    /// @brief GAN Agent Generator Node
    /// </summary>
    public class GAN_Generate_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// The copy is kept across solves, and it receives any loaded weights.
        /// </summary>
        private Pug.Agents.GANAgent agent;

        public GAN_Generate_GUI() : base("GAN Generate Image", "Generate", "Generate images with a trained GAN agent.", "Pug", "2. Agents")
        {

        }



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
    
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {


        }

        protected override void RegisterEvaluationUnits(UIWidgets.EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit("ExtendableComponent", "ExtComp", "Extendable component", null);

            mngr.RegisterUnit(unit);

            unit.RegisterInputParam(new Param_Pug(), "Agent", "Agent", "Agent with trained Neural Network.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input data tensor.", GH_ParamAccess.item);
            unit.RegisterOutputParam(new Param_Pug(), "Generated", "Gen", "Generated images.");

            // Load menu

            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "File Path to load neural network weights", GH_ParamAccess.item); int path_idx = 2;
            // Path is unit input 2, and it is the only input in the collapsed Load menu.
            unit.Inputs[path_idx].Parameter.Optional = true;

            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu2.Name = "Load";
            menu2.Collapse();

            unit.AddMenu(menu2);
            for (int i = path_idx; i <= path_idx; i++)
            {
                menu2.RegisterInputPlug(unit.Inputs[i]);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, UIWidgets.EvaluationUnit unit)
        {
            string message = "";
            bool checkExpirationDate = Pug.Utilities.License.CheckExpirationDate(OnPingDocument().FilePath, out message);
            if (!checkExpirationDate)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }

            GH_Pug ip = new GH_Pug();
            // A missing or null agent stops the solve with an error.
            if (!DA.GetData(0, ref ip) || ip == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input agent is null.");
                return;
            }

            Pug.Agents.GANAgent input_agent = (Pug.Agents.GANAgent)ip.Value;

            // Only a fresh or differing agent causes a new copy, so weights loaded into the
            // current copy remain while the same agent keeps arriving.
            if(agent == null || !agent.Equals(input_agent))
            {
                agent = new Agents.GANAgent(input_agent);
            }

            GH_Pug ip2 = new GH_Pug();
            if (!DA.GetData(1, ref ip2)) return;
            Pug.Neural_Networks.Tensor tsr2 = (Pug.Neural_Networks.Tensor)ip2.Value;

            // An agent with no trained generator models cannot predict, so the solve stops here.
            if(agent.TrainedGeneratorModels == null || agent.TrainedGeneratorModels.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No trained ANN detected.");
                return;
            }

            // For example, a latent dimension of 100 needs a tensor with exactly 100 values,
            // whatever its shape.
            if (tsr2.GetSize() != agent.LatentDim)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Size of input tensor must match Latent Dim of GAN");
                return;
            }


            string path = "";
            if (DA.GetData(2, ref path))
            {
                // Weights load after the checks and before Predict, so the prediction uses them.
                agent.Load(path);
            }

            // Predict is called with 0 as its second argument, and its result is wrapped in a new
            // Tensor for output.
            var generated_images = new Tensor(agent.Predict(tsr2, 0));
            DA.SetData(0, generated_images);

        }
        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.generated_images;
        public override Guid ComponentGuid => new Guid("286c468e-a6a8-4599-8983-b600c64a2d45");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
