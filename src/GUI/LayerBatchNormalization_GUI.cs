/*
 * Defines the batch-normalization option of a switchable layer component. It registers a
 * parent-layer input and a momentum input, with 0.99 as the default. On solve it creates a
 * BatchNormalizationLayer that carries the parent's upstream layers plus the parent, so each new
 * layer holds the whole chain leading up to it.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.UIWidgets;
using Pug.Utilities;
using Layer = Pug.Neural_Networks.Layer;
using Rhino.Geometry;
using System.Drawing;
using Pug.Neural_Networks;
using Pug.Properties;

namespace Pug.GUI
{
    public class LayerBatchNormalization_GUI : SubComponent
    {
        public override string name() => "Batch Normalization Layer";

        public override string display_name() => "BatchNorm";

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(name(), display_name(), "Construct a LeakyReLU layer.", null);
            unit.Icon = Resources.Keras_Layer;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Parent ", "P", "Parent layer.", GH_ParamAccess.item);
            // The same 0.99 default is repeated as the local initial value in SolveInstance.
            unit.RegisterInputParam(new Param_Number(), "Momentum", "Momentum", "Momentum.", GH_ParamAccess.item, new GH_Number(0.99));

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            // The level is always Warning; success is signalled by leaving msg empty rather than
            // by changing the level.
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            double momentum = 0.99;

            // The type pattern also fails for a null value, so an empty wrapper is reported the
            // same way as a wrong type.
            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // The return value is ignored, so momentum stays 0.99 when nothing is read.
            DA.GetData(1, ref momentum);

            // The list copies the parent's upstream layers and appends the parent last, so the new
            // layer's chain runs from the first layer through its direct parent.
            DA.SetData(0, new BatchNormalizationLayer(parent.ID, momentum, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
