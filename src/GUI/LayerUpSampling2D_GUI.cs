/*
 * Provides the UpSampling2D sub-unit of the layer switcher, which takes only a parent layer and
 * outputs an UpSampling2DLayer chained after it. No size or factor input is registered, so the
 * layer is built from the parent's ID and upstream list alone.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class LayerUpSampling2D_GUI : SubComponent
    {
        public override string name()
        {
            return "UpSampling2D Layer";
        }

        public override string display_name()
        {
            return "UpSampling2D";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct an UpSampling2D layer.",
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

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();

            // Both a missing input and a value that is not a Layer give the same warning and leave
            // the output unset.
            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }

            // The new upstream list is the parent's upstream layers followed by the parent, in
            // that order.
            DA.SetData(0, new UpSampling2DLayer(parent.ID, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
