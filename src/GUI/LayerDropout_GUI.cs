/*
 * Provides the Dropout sub-unit of the layer switcher. It takes one required parent input and an
 * optional rate, and produces a DropuotLayer that records the parent's ID and an upstream list
 * ending in the parent. A missing or non-layer parent yields a warning and no output.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class LayerDropout_GUI : SubComponent
    {
        public override string name()
        {
            return "Dropout Layer";
        }

        public override string display_name()
        {
            return "Dropout";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct a dropout layer.",
              null)
            { Icon = Properties.Resources.Keras_Layer };
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {
        }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(
            new Param_Pug(),
            "Parent ",
            "P",
            "Parent layer.",
            GH_ParamAccess.item);

            unit.RegisterInputParam(
            new Param_Number(),
            "Rate",
            "R",
            "Dropout rate.",
            GH_ParamAccess.item);
            // Marked optional, so an unconnected rate leaves the default that SolveInstance sets.
            unit.Inputs[1].Parameter.Optional = true;

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");
        }

        /// <summary>
        /// The rate is 0.5 when empty.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            double rate = 0.5;

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // The result of GetData is ignored, so on failure rate keeps its initial value. The
            // value is passed on without a range check.
            DA.GetData(1, ref rate);

            // A new upstream list is built from the parent's list with the parent appended,
            // leaving the parent's list unchanged.
            DA.SetData(0, new DropuotLayer(parent.ID, rate, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
