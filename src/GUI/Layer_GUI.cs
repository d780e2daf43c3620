/*
 * Hosts every layer sub-unit behind one switchable component. RegisterEvaluationUnits fills
 * subcomponents_ and lets each sub-unit register its own unit, and SolveInstance finds the
 * sub-unit whose name matches the active unit and delegates to it. A non-empty warning text
 * returned by the sub-unit becomes a runtime message at the level the sub-unit gives. The default
 * unit is read from the first list entry, so it depends on RegisterEvaluationUnits having filled
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class Layer_GUI : GH_SwitcherComponent
    {
        public Layer_GUI()
          : base(
          "Keras Layer",
          "Keras Layer",
          "Construct a layer for a neural network.",
          "Pug",
          "1. Neural Networks")
        {
            // Turns off the component's viewport preview.
            Hidden = true;
        }

        public override IEnumerable<string> Keywords =>
          new[] { "layer", "construct" };

        public override string UnitMenuName => "Type of Component";

        // Order as they appear in the menu drop-down.
        List<SubComponent> subcomponents_ = new List<SubComponent>();

        /// <summary>
        /// After registration, index 0 is LayerInput_GUI; before registration the list is empty and
        /// this lookup would throw.
        /// </summary>
        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // The list order sets the order in the menu and makes the first entry the default
            // unit.
            subcomponents_.Add(new LayerInput_GUI());
            subcomponents_.Add(new LayerDense_GUI());
            subcomponents_.Add(new LayerConv2D_GUI());
            subcomponents_.Add(new LayerConv2DTranspose_GUI());
            subcomponents_.Add(new LayerMaxPooling2D_GUI());
            subcomponents_.Add(new LayerFlatten_GUI());
            subcomponents_.Add(new LayerDropout_GUI());
            subcomponents_.Add(new LayerLeakyReLU_GUI());
            subcomponents_.Add(new LayerReshape_GUI());
            subcomponents_.Add(new LayerBatchNormalization_GUI());
            subcomponents_.Add(new LayerUpSampling2D_GUI());

            foreach (SubComponent comp in subcomponents_)
                comp.registerEvaluationUnits(mngr);
        }

        protected override void SolveInstance(
          IGH_DataAccess DA, EvaluationUnit unit)
        {
            // A null unit produces no output and no message.
            if (unit != null)
            {
                foreach (var comp in subcomponents_)
                    if (unit.Name.Equals(comp.name()))
                    {
                        comp.SolveInstance(DA, out var wng, out var lvl);
                        // For example, "Check filters. " becomes "Check filters. It may cause
                        // errors." at the level the sub-unit returned.
                        if (wng != "")
                            AddRuntimeMessage(lvl,
                              wng + "It may cause errors.");
                        return;
                    }
                // Reached only when no sub-unit's name matches the active unit.
                throw new Exception("Invalid sub-component");
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon =>
          Properties.Resources.Keras_Layer;

        /// <summary>
        /// This GUID identifies the component in saved definitions and must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a3918176-7169-4f91-8f3d-25863febd09d");
    }
}
