/*
 * Trains a GAN's generator and discriminator and outputs the agent with the loss histories of
 * both. After a license check, each solve needs Run, a training tensor and two networks. The
 * networks are passed to the agent's CreateGeneratorAndDiscriminator every time, even when Run is
 * false. When Run is true, the model is reset, trained with the batch size and epochs, and saved
 * if the path names an existing directory. The agent and both loss lists live in fields, so the
 * outputs keep the last results between runs.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Pug.Utilities;
using Pug.UIWidgets;
using Pug.Neural_Networks;
using System.IO;

namespace Pug.GUI
{
    /// <summary>
    /// @brief GAN Agent Training Node
    /// </summary>
    public class GAN_Train_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// This single agent is reused across solves and is replaced only when training throws.
        /// </summary>
        private Pug.Agents.GANAgent agent = new Agents.GANAgent();

        /// <summary>
        /// The loss lists hold the last training history and are output on every solve that gets
        /// past the checks.
        /// </summary>
        private List<double> loss_generator = new List<double>();

        private List<double> loss_discriminator = new List<double>();


        public GAN_Train_GUI() : base("GAN Agent", "GAN", "Train Generator and Discriminator of GAN Agent.", "Pug", "2. Agents")
        {

        }



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
    
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "Agent", "GAN Agent", GH_ParamAccess.item);
            pManager.AddNumberParameter("Generator Loss", "GLoss", "Loss history of Generator Agent", GH_ParamAccess.list);
            pManager.AddNumberParameter("Discriminator Loss", "DLoss", "Loss history of Discriminator Agent", GH_ParamAccess.list);

        }

        protected override void RegisterEvaluationUnits(UIWidgets.EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit("ExtendableComponent", "ExtComp", "Extendable component", null);

            mngr.RegisterUnit(unit);

            // Run is unit input 0. It is followed by X (1), Generator (2), Discriminator (3), Path
            // (4), Batch Size (5) and Epochs (6).
            unit.RegisterInputParam(new Param_Boolean(), "Run", "Run", "Start training.", GH_ParamAccess.item);

            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input training data tensors.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "Generator", "Gen", "ANN that represents the Generator.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "Discriminator", "Dis", "ANN that represents the Discriminator.", GH_ParamAccess.item);

            // Saving
            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "Directory Path to save neural network weights", GH_ParamAccess.item); int path_idx = 4;
            // Path is optional and sits alone in the expanded Save menu.
            unit.Inputs[path_idx].Parameter.Optional = true;
            GH_ExtendableMenu menu3 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu3.Name = "Save";
            menu3.Expand();
            unit.AddMenu(menu3);
            for (int i = path_idx; i <= path_idx; i++)
            {
                menu3.RegisterInputPlug(unit.Inputs[i]);
            }

            unit.RegisterInputParam(new Param_Integer(), "Batch Size", "Batch", "Batch size.", GH_ParamAccess.item, new GH_Integer(64));
            unit.RegisterInputParam(new Param_Integer(), "Epochs", "Epochs", "Epochs in training process.", GH_ParamAccess.item, new GH_Integer(20));
            int hyper_idx = 5;
            // Batch Size and Epochs, at indices 5 and 6, are optional and fall back to 64 and 20.
            unit.Inputs[hyper_idx].Parameter.Optional = true;
            unit.Inputs[hyper_idx + 1].Parameter.Optional = true;
            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(1, "Extendable Menu");
            menu2.Name = "Hyperparameters";
            menu2.Collapse();

            unit.AddMenu(menu2);
            for (int i = hyper_idx; i <= hyper_idx + 1; i++)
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

            bool run = false;
            // Without a Run value the solve ends silently, with no outputs set.
            if (!DA.GetData(0, ref run)) 
                return;
            


            // Check train data
            GH_Pug ip2 = new GH_Pug();
            if (!DA.GetData(1, ref ip2) || ip2 == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input tensor is null.");
                return;
            }
            Pug.Neural_Networks.Tensor tensor = (Pug.Neural_Networks.Tensor)ip2.Value;

            // Check ANN's
            GH_Pug ip3 = new GH_Pug();
            if (!DA.GetData(2, ref ip3))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check Generator.");
                return;
            }
            // The as cast yields null for a value that is not an ANN, and that gives the same
            // message as a missing input.
            var ann_generator = ip3.Value as ANN;
            if (ann_generator == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check Generator.");
                return;
            }
            GH_Pug ip4 = new GH_Pug();
            if (!DA.GetData(3, ref ip4))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check Discriminator.");
                return;
            }
            var ann_discriminator = ip4.Value as ANN;
            if (ann_discriminator == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check Discriminator.");
                return;
            }

            // This runs on every solve, so invalid networks or a mismatched tensor block the
            // outputs even when Run is false.
            if(!agent.CreateGeneratorAndDiscriminator(ann_generator,ann_discriminator, tensor, out message, false))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }

            if (run)
            {
                try
                {
                    // The model is reset before each training run, so every run starts again
                    // rather than continuing.
                    agent.ResetModel();


                    bool verbose = false;

                    int batch_size = 64; DA.GetData(5, ref batch_size);
                    int epochs = 20; DA.GetData(6, ref epochs);

                    // A batch size of zero or less skips training and keeps the previous loss
                    // lists, but the save step still runs.
                    if (batch_size > 0)
                    {
                        loss_generator = new List<double>();
                        loss_discriminator = new List<double>();

                        // Fresh lists are passed by ref, so the histories hold only this run's
                        // losses.
                        agent.Train(tensor.Array, ref loss_generator, ref loss_discriminator, batch_size, epochs, verbose);
                    }
                    string path = "";
                    // Saving happens only for a path that names an existing directory, and any
                    // other path is ignored without a message.
                    if (DA.GetData(4, ref path) && Directory.Exists(path))
                    {
                        agent.Save(path);
                    }
                }
                catch (Exception ex)
                {
                    // On any exception the agent and histories are replaced with empty ones, and
                    // the solve returns without outputs.
                    agent = new Agents.GANAgent();
                    loss_generator = new List<double>();
                    loss_discriminator = new List<double>();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                    return;
                }
            }

            // These outputs are set whether or not training ran, so Run false re-outputs the
            // current agent and the last histories.
            DA.SetData(0, agent);
            DA.SetDataList(1, loss_generator);
            DA.SetDataList(2, loss_discriminator);
        }
        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.palette;
        public override Guid ComponentGuid => new Guid("e3938c5b-6aa8-4d38-8489-37d0537b8dd6");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
