/*
 * Builds a Keras model object from a chain of layers and can also attach an optimizer chosen in an
 * expandable menu. SolveInstance takes the output layer, gathers its upstream layers in front of
 * it and wraps them in an ANN. The optional name, optimizer, learning rate and Adam betas are then
 * applied in that order. Betas are only accepted together with the Adam optimizer: with any other
 * optimizer the solve stops with a warning and sets no output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GH_IO.Serialization;

using Pug.UIWidgets;

using Tensorflow;
using Tensorflow.Keras;
using Tf = Tensorflow.Binding;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;
using NumSharp;
using static Tensorflow.Keras.Layers.LayersApi;

using Rhino.Geometry;
using Layer = Pug.Neural_Networks.Layer;
using Pug.Neural_Networks;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Pug.Utilities;

namespace Pug.GUI
{
    public class CreateModel2_GUI : GH_SwitcherComponent
    {
        public CreateModel2_GUI() 
            : base("Keras Model", "Keras Model", 
                "Create a Keras Model or Neural Network.", "Pug", "1. Neural Networks")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 must carry the final layer of a chain; the model's whole layer list is
            // rebuilt from this one item.
            pManager.AddParameter(new Param_Pug(), "Layer ", "L", "Output layer.", GH_ParamAccess.item);
            pManager.AddTextParameter("Name ", "N", "Model name.", GH_ParamAccess.item);
            // Without this, a missing name would block the solve; the empty-string default below
            // then stands.
            Params.Input[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "ANN", "ANN", "Keras Sequential Model.", GH_ParamAccess.item);
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit("ExtendableComponent", "ExtComp", "Extendable component");

            mngr.RegisterUnit(unit);

            // Inputs registered on the evaluation unit come after the two fixed inputs, so
            // SolveInstance reads Opt, LR, β1 and β2 at indices 2 to 5.
            unit.RegisterInputParam(new Param_Integer(), "Keras Optimizer", "Opt", HelperLibrary.DescriptionTypes(typeof(OptimizerType)), GH_ParamAccess.item);
            // The integer input is shown as a choice list built from the OptimizerType enum, and
            // the chosen index is cast back to that enum in SolveInstance.
            unit.Inputs[0].EnumInput = HelperLibrary.ListTypes(typeof(OptimizerType));
            unit.Inputs[0].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Learning Rate", "LR", "Learning Rate", GH_ParamAccess.item, new GH_Number(0.001));
            unit.Inputs[1].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Beta 1", "β1", "Beta 1 parameter of Adam Optimizer 0.9 by default", GH_ParamAccess.item);
            unit.Inputs[2].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Beta 2", "β2", "Beta 2 parameter of Adam Optimizer 0.999 by default", GH_ParamAccess.item);
            unit.Inputs[3].Parameter.Optional = true;


            var menu = new GH_ExtendableMenu(1, "Extendable Menu");
            menu.Name = "Optimizer";

            // The optimizer menu starts open, so all four settings are visible when the component
            // is placed.
            menu.Expand();

            unit.AddMenu(menu);

            // Moves all four unit inputs (optimizer, learning rate and both betas) under the one
            // menu; the bounds must follow the registration order above.
            for (int i = 0; i <= 3; i++)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // retrieve input data
            GH_Pug layer = new GH_Pug();
            // A missing layer ends the solve before a model is built, so the output stays empty.
            if (!DA.GetData(0, ref layer))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Layer is null. ");
                return;
            }

            Layer l = (Layer)layer.Value;

            // The wrapper can be filled yet hold no layer, so the value is checked again after the
            // cast.
            if (l == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Layer is null. ");
                return;
            }


            // The upstream layers come first and the given layer is appended last, so the model
            // ends at the layer that was passed in.
            List<Layer> layers = new List<Layer>();
            layers.AddRange(l.UpstreamLayers);
            layers.Add(l);

            ANN m = new ANN(layers);

            string name = "";
            // The return value is ignored; with no name connected, the model keeps the empty
            // string.
            DA.GetData(1, ref name);
            m.Name = name;

            int optimizerIndex = 0;
            // The learning rate is only read and applied when an optimizer index is supplied;
            // otherwise GetOptimizer is never called.
            if (DA.GetData(2, ref optimizerIndex))
            {
                // 0.0 is kept only if the LR input yields no value.
                double learningRate = 0.0;
                DA.GetData(3, ref learningRate);

                m.GetOptimizer((OptimizerType)optimizerIndex, learningRate);
            }

            // For now Adam only!!!!
            double beta1 = 0.9;
            double beta2 = 0.999;
            // The non-short-circuit | makes both GetData calls run, so each beta is read even when
            // the other is missing. For example, with only β2 = 0.98 connected, Adam is built with
            // β1 = 0.9 and β2 = 0.98.
            if (DA.GetData(4, ref beta1) | DA.GetData(5, ref beta2))
            {
                // Betas with any optimizer other than Adam abort the solve and leave the output
                // unset.
                if ((OptimizerType)optimizerIndex != OptimizerType.Adam)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Parameters Beta only apply to Adam optimizer. ");
                    return;
                }

                // This replaces any optimizer set above and takes the rate from the model's
                // LearningRate property rather than from the local input value.
                m.Optimizer = keras.optimizers.Adam((float)m.LearningRate, (float)beta1, (float)beta2);
            }

            DA.SetData(0, m);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Create_Model;

        public override Guid ComponentGuid => new Guid("d2da54e9-31f9-4fb2-a0a1-af7379474094");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
