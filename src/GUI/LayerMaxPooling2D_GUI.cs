/*
 * Provides the MaxPooling2D sub-unit of the layer switcher. Setup registers the parent, pool size,
 * stride and padding, and SolveInstance validates them in that order before outputting a
 * MaxPooling2DLayer chained after the parent. Unlike the convolution unit, pool size and stride
 * are required lists and are passed to the layer as given, never replaced by null. Padding is
 * converted through Conv2DLayer.GetPadding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class LayerMaxPooling2D_GUI : SubComponent
    {
        public override string name()
        {
            return "MaxPooling2D Layer";
        }

        public override string display_name()
        {
            return "MaxPooling2D";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct a MaxPooling2D layer.",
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

            // Neither list is marked optional, so both must be connected; the indices are 0
            // parent, 1 pool size, 2 stride and 3 padding.
            unit.RegisterInputParam(new Param_Integer(), "Pool size", "S", "Pool size.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Stride", "Str", "Stride size.", GH_ParamAccess.list);
            unit.RegisterInputParam(
              new Param_Integer(),
              "Padding",
              "P",
              HelperLibrary.DescriptionTypes(typeof(PaddingType)),
              GH_ParamAccess.item);
            // Padding arrives as an integer; SolveInstance checks it against PaddingType before
            // casting.
            unit.Inputs[3].EnumInput = HelperLibrary.ListTypes(typeof(PaddingType));
            unit.Inputs[3].Parameter.Optional = true;

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");
        }

        /// <summary>
        /// Pool size and stride entries must be positive; padding is valid when empty.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            List<int> pool_size = new List<int>();
            List<int> strides = new List<int>();
            int padding = 0;

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // GetDataList returns false for an unconnected list, and || stops early, so the stride
            // is not read when the pool size fails. Each entry must be positive; for example, pool
            // [2, 2] with stride [2, 2] passes, while stride [0, 2] fails.
            if (!DA.GetDataList(1, pool_size) || !DA.GetDataList(2, strides) || pool_size.Any(x => x <= 0) || strides.Any(x => x <= 0))
            {
                msg = "Check pool size and stride. ";
                return;
            }
            // An empty padding input leaves padding at 0 before the enum check.
            DA.GetData(3, ref padding);
            if (!Enum.IsDefined(typeof(PaddingType), padding))
            {
                msg = "Check padding. ";
                return;
            }

            // The lists go to the layer unchanged; the upstream list is a new copy of the parent's
            // list with the parent appended.
            DA.SetData(0, new MaxPooling2DLayer(parent.ID, pool_size, strides, Conv2DLayer.GetPadding((PaddingType)padding), new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
