/*
 * Provides the Reshape sub-unit of the layer switcher. It reads a parent layer and a target shape
 * and outputs a ReshapeLayer chained after the parent. The shape check is the same as the Input
 * unit's, but it runs only after the parent passes its check, so a missing parent is reported
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class LayerReshape_GUI : SubComponent
    {
        public override string name()
        {
            return "Reshape Layer";
        }

        public override string display_name()
        {
            return "Reshape";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct reshape layer.",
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

            // Index 1 is required, and the list holds one entry per target dimension.
            unit.RegisterInputParam(
            new Param_Integer(),
            "Shape",
            "S",
            "Input shape.",
            GH_ParamAccess.list);

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Input Layer");
        }

        /// <summary>
        /// Every entry of the target shape must be positive.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            List<int> shape = new List<int>();

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // An unconnected or empty list and any zero or negative entry are rejected; for
            // example, [7, 7, 64] passes and [7, -1] fails.
            if (!DA.GetDataList(1, shape) || shape.Count == 0 || shape.Any(x => x <= 0))
            {
                msg = "Check input shape. ";
                return;
            }

            // The upstream list is copied from the parent's list and extended with the parent.
            DA.SetData(0, new ReshapeLayer(parent.ID, shape, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
