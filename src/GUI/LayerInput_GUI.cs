/*
 * Provides the Input sub-unit of the layer switcher, which takes no parent input. It reads a shape
 * list and outputs an InputLayer built from that shape alone, which other layer units can then use
 * as their parent.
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
    public class LayerInput_GUI : SubComponent
    {
        public override string name()
        {
            return "Input Layer";
        }

        public override string display_name()
        {
            return "Input";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct input layer.",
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
            new Param_Integer(),
            "Shape",
            "S",
            "Input shape.",
            GH_ParamAccess.list);

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Input Layer");
        }

        /// <summary>
        /// Every entry of the shape must be positive.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            List<int> shape = new List<int>();

            // An unconnected input, an empty list or any entry at or below zero is rejected; for
            // example, [28, 28, 1] passes and [28, 0] fails.
            if (!DA.GetDataList(0, shape) || shape.Count == 0 || shape.Any(x => x <= 0))
            {
                msg = "Check input shape. ";
                return;
            }

            // Only the shape is given, so this layer has no upstream list to carry.
            DA.SetData(0, new InputLayer(shape));
        }
    }
}
