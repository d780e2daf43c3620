/*
 * Unpacks the neural networks held by an agent into Grasshopper outputs: a list of network names,
 * a tree of layer names, and trees of flattened weights and biases. Each tree branch is addressed
 * {i;j}, with i the network index and j the layer index within that network, so the three trees
 * line up branch for branch. Weights and biases are only filled for layers with exactly two
 * trainable variables; other layers keep empty branches.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Pug;

using Pug.Neural_Networks;
using Pug.Agents;
using Pug.Utilities;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Tensorflow.Keras.Engine;

namespace Pug.GUI
{
    public class DeconstructANN_GUI : GH_Component
    {
        public DeconstructANN_GUI()
          : base("Deconstruct ANN", "Deconstruct ANN",
            "Deconstruct ANN from Agent.",
            "Pug", "1. Neural Networks")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Agent", "A", "Agent to get ANN from.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "ANN Name.", GH_ParamAccess.list);
            pManager.AddTextParameter("Layers", "L", "ANN Layers.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Weights", "W", "Layer weights.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Bias", "B", "Layer biases.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Pug agent_goo = new GH_Pug();
            // When the agent input has no data, the solve returns silently, with no warning.
            if (!DA.GetData(0, ref agent_goo)) return;
            if (agent_goo == null) return;
            // `as` yields null for any value that is not an Agent, so the check below covers both
            // a null value and a wrong type.
            Agent agent = agent_goo.Value as Agent;

            if (agent == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input agent is null.");
                return;
            }

            // Every network is walked in array order; position i in this array becomes the first
            // path index of each output tree.
            IModel[] networks = agent.GetNeuralNetworks();

            List<string> names = new List<string>();
            GH_Structure<GH_String> names_layer = new GH_Structure<GH_String>();
            GH_Structure<GH_Number> ws = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> bs = new GH_Structure<GH_Number>();

            for (int i = 0; i < networks.Length; i++)
            {
                names.Add(networks[i].Name);
                for (int j = 0; j < networks[i].Layers.Count; j++)
                {
                    // The path is created in all three trees before anything is appended, so a
                    // layer without weights still gets an empty branch at {i;j}. This keeps the
                    // weight and bias trees aligned with the layer-name tree.
                    GH_Path path = new GH_Path(i, j);

                    names_layer.EnsurePath(path);
                    ws.EnsurePath(path);
                    bs.EnsurePath(path);

                    names_layer.Append(new GH_String(networks[i].Layers[j].Name));

                    // Only layers with exactly two trainable variables are read; the first is
                    // taken as the weights and the second as the bias.
                    if(networks[i].Layers[j].TrainableVariables.Count == 2)
                    {
                        // The variable is flattened into one list of numbers per branch. For
                        // example, a dense layer mapping 3 inputs to 2 units gives 6 weight
                        // numbers here and 2 bias numbers below.
                        ws.AppendRange(((Tensorflow.Tensor)networks[i].Layers[j].TrainableVariables[0].numpy()).ToArray<float>().Select(
                      x => new GH_Number(x)));
                        bs.AppendRange(((Tensorflow.Tensor)networks[i].Layers[j].TrainableVariables[1].numpy()).ToArray<float>().Select(
                      x => new GH_Number(x)));
                    }
                    
                }
            }

            DA.SetDataList(0, names);
            DA.SetDataTree(1, names_layer);
            DA.SetDataTree(2, ws);
            DA.SetDataTree(3, bs);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.deconstruct_agent;

        public override Guid ComponentGuid => new Guid("7a0e4793-fce0-4536-b42c-071444ef7971");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
