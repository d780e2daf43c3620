/*
 * Provides the LeakyReLU sub-unit of the layer switcher. It reads a parent layer and an alpha
 * value and outputs a LeakyReLULayer chained after the parent. Alpha defaults to 0.3 both at the
 * parameter and again in SolveInstance.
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
    public class LayerLeakyReLU_GUI : SubComponent
    {
        public override string name()
        {
            return "LeakyReLU Layer";
        }

        public override string display_name()
        {
            return "LeakyReLU";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct a LeakyReLU layer.",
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

            // The GH_Number default fills alpha when nothing is connected, so this input is not
            // marked optional.
            unit.RegisterInputParam(
                new Param_Number(),
                "Alpha",
                "A",
                "Alpha.",
                GH_ParamAccess.item, new GH_Number(0.3));

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            // This is the same 0.3 as the parameter default and is kept if GetData fails, so the
            // two numbers should stay equal.
            double alpha = 0.3;

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // Alpha is passed on unchecked, so any number is accepted, including a negative one.
            DA.GetData(1, ref alpha);

            DA.SetData(0, new LeakyReLULayer(parent.ID, alpha, new List<Layer>(parent.UpstreamLayers) { parent }));
        }
    }
}
