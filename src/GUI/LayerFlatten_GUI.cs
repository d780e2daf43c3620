/*
 * Provides the Flatten sub-unit of the layer switcher, which takes only a parent layer and outputs
 * a FlattenLayer chained after it. The only check is that the parent input holds a Layer;
 * otherwise a warning text is returned and the output stays unset.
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
    public class LayerFlatten_GUI : SubComponent
    {
        public override string name()
        {
            return "Flatten Layer";
        }

        public override string display_name()
        {
            return "Flatten";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct a flatten layer.",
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

            // Both an unconnected input and a Pug value that is not a Layer end here with the same
            // warning.
            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }

            // The upstream list passed on is the parent's upstream layers followed by the parent
            // itself; for example, [Input, Dense] when the parent is a Dense after an Input.
            DA.SetData(0, new FlattenLayer(parent.ID, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
