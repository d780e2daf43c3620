/*
 * Builds a Tensor from a flat list of numbers and a shape, and outputs it through a Pug parameter.
 * SolveInstance checks the values, then checks the shape against the value count, and only then
 * converts the values to float and constructs the Tensor. Any failed check produces a single
 * warning and no output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Pug.Neural_Networks;
using System.Linq;
using Grasshopper.Kernel.Parameters;

namespace Pug.GUI
{
    public class TensorConstruct_GUI : GH_Component
    {
        public TensorConstruct_GUI()
          : base("Construct Tensor",
              "Tensor",
              "Construct Tensor.",
              "Pug", "1. Neural Networks")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Number(), "Values", "Val", "Values to be reshaped into a tensor.", GH_ParamAccess.list);
            // Flatten mapping collapses any input tree into one list before solving, so all values
            // arrive in one call.
            Params.Input[0].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Integer(), "Shape", "S", "Tensor shape without batch dimension.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Pug.GUI.Param_Pug(), "Tensor", "T", "Tensor", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> values = new List<double>();
            List<int> shape = new List<int>();
            string warning = "";
            // A missing or empty values list stops here, before the shape is read.
            if (!DA.GetDataList<double>(0, values) || values.Count == 0) warning = "Check input values. ";
            else if (!DA.GetDataList<int>(1, shape) || shape.Any(x => x == 0) || values.Count < shape.Aggregate((a, x) => a * x) || values.Count % shape.Aggregate((a, x) => a * x) != 0) warning = "Check input shape. ";
            else
            {
                // The values are narrowed from double to float for the Tensor.
                Tensor data = new Tensor(values.ConvertAll(x => (float)x), shape);
                if( data == null ) { warning = "Provided shape does not match with list of values. "; } else { DA.SetData(0, data); }
            }

            // The warning is raised at Warning level with exactly the text set above.
            if (warning != "")
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
                return;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.tensor;
            }
        }

        public override Guid ComponentGuid => new Guid("57b41093-b431-4c5c-ac1d-5e0a53451adc");
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
