/*
 * Turns a tensor into a new Tensor, built with the Tensor constructor from the input, and calls
 * Reshape on it with the given integer list. The result goes out as a separate object, not the
 * input object itself. What shapes Reshape accepts is decided by Tensor, not here. A missing
 * tensor or a shape list that cannot be read ends the solve with a warning and no output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;


namespace Pug.GUI
{
    public class TensorReshape_GUI : GH_Component
    {

        public TensorReshape_GUI() : base("Reshape Tensor", "Tensor", "Reshape Tensor.", "Pug", "1. Neural Networks")
        {
        }

        #region UI
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Tensor", "T", "Tensor", GH_ParamAccess.item);
            // List access gathers all wired integers into the one shape list used by Reshape.
            pManager.AddParameter(new Param_Integer(), "Shape", "Val", "Values to operate with the input tensor.", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Tensor", "T", "Tensor", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string msg = "";
            Pug.Utilities.GH_Pug input = new Pug.Utilities.GH_Pug();
            List<int> shape = new List<int>();

            // Missing input stops here, before the shape is read.
            if (!DA.GetData(0, ref input))
            {
                msg = "Input tensor is null. ";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                return;
            }
            // A shape list that cannot be read warns and leaves the output unset.
            if (!DA.GetDataList(1, shape))
            {
                msg = "Check input shape. ";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                return;
            }

            // Reshape is applied to this new object rather than to input.Value.
            Tensor output_tensor = new Tensor(input.Value as Tensor);
            output_tensor.Reshape(shape);

            DA.SetData(0, output_tensor);
        }

        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.tensorflow_reshape;

        public override Guid ComponentGuid => new Guid("68fa2179-3519-40e6-a176-7d2bfade35fd");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion
    }
}
