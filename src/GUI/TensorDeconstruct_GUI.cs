/*
 * Splits a tensor into its values, its shape without the batch dimension, and its batch count.
 * Values are flattened, then cut into runs of sampleSize elements, one run per batch entry. With
 * no batch index, every run goes into a data tree with one branch per batch. With an index, only
 * that run is output as a list. Float tensors give numbers and byte tensors give integers. Shape
 * and batch count are output for any tensor that gets past the index check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;


namespace Pug.GUI
{
    public class TensorDeconstruct_GUI : GH_Component
    {

        public TensorDeconstruct_GUI() : base("Deconstruct Tensor", "Tensor", "Deconstruct Tensor.", "Pug", "1. Neural Networks")
        {
        }

        #region UI
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Tensor", "T", "Tensor", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Integer(), "Batch", "B", "Optional batch to get from tensor. If no input is provided, the complete tensor is deconstructed.", GH_ParamAccess.item);
            Params.Input[1].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Number(), "Values", "Val", "Tensor values.", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Integer(), "Shape", "S", "Tensor shape without batch dimension.", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Integer(), "Batch Dimension", "B", "Batch dimension.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string msg = "";
            Pug.Utilities.GH_Pug input = new Pug.Utilities.GH_Pug();
            int batch = 0;

            // Without a tensor the component warns and stops before setting any output.
            if (!DA.GetData(0, ref input))
            {
                msg = "Input tensor is null. ";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                return;
            }

            Neural_Networks.Tensor tensor = input.Value as Neural_Networks.Tensor;
            // The number of values in one batch entry, used as the stride into the flat list
            // below.
            int sampleSize = tensor.GetSize();

            // Only float and byte tensors fill Values. A tensor of another type skips both
            // branches, so only Shape and Batch Dimension are set.
            if (tensor.Type == typeof(float))
            {
                GH_Structure<GH_Number> values = new GH_Structure<GH_Number>();

                // Flattens every batch into one list so each batch is a contiguous run of
                // sampleSize values, e.g. shape [2,3] with batch 4 gives 24 floats and batch 2
                // starts at index 12.
                List<float> flat_array = ((float[])tensor.Array.reshape(sampleSize * tensor.BatchDim).ToMultiDimArray<float>()).ToList();

                // An empty batch input means the whole tensor: branch {i} holds batch entry i. For
                // example, 3 entries give branches {0}, {1} and {2}.
                if (!DA.GetData(1, ref batch))
                {
                    for (int i = 0; i < tensor.BatchDim; i++)
                    {
                        GH_Path path = new GH_Path(i);
                        values.EnsurePath(path);
                        var sub_array = flat_array.GetRange(sampleSize * i, sampleSize);
                        values.AppendRange(sub_array.Select(x => new GH_Number(x)));
                    }
                    DA.SetDataTree(0, values);
                }
                else
                {
                    // Valid indexes run from 0 to BatchDim - 1, so a batch dimension of 4 accepts
                    // 0 to 3. An index outside that range returns before Shape and Batch Dimension
                    // are set.
                    if (batch >= tensor.BatchDim || batch < 0)
                    {
                        msg = "Requested batch exceeds tensor dimension. ";
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                        return;
                    }

                    // Entry batch starts at sampleSize * batch. With 6 values per entry, batch 2
                    // is the values at indexes 12 to 17.
                    DA.SetDataList(0, flat_array.GetRange(sampleSize * batch, sampleSize).Select(x => new GH_Number(x)));
                }
            }
            else if (tensor.Type == typeof(byte))
            {
                GH_Structure<GH_Integer> values = new GH_Structure<GH_Integer>();

                // Byte values become GH_Integer, so they stay whole numbers from 0 to 255 instead
                // of turning into doubles.
                List<byte> flat_array = tensor.Array.reshape(sampleSize * tensor.BatchDim).ToByteArray().ToList();

                // Same tree-or-single-batch choice as the float branch, using integer goo.
                if (!DA.GetData(1, ref batch))
                {
                    for (int i = 0; i < tensor.BatchDim; i++)
                    {
                        GH_Path path = new GH_Path(i);
                        values.EnsurePath(path);
                        var sub_array = flat_array.GetRange(sampleSize * i, sampleSize);
                        values.AppendRange(sub_array.Select(x => new GH_Integer(x)));
                    }
                    DA.SetDataTree(0, values);
                }
                else
                {
                    if (batch >= tensor.BatchDim || batch < 0)
                    {
                        msg = "Requested batch exceeds tensor dimension. ";
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                        return;
                    }

                    DA.SetDataList(0, flat_array.GetRange(sampleSize * batch, sampleSize).Select(x => new GH_Integer(x)));
                }
            }

            // Reached after either type branch. It is also reached when neither branch ran, so
            // Shape is set even when Values is empty.
            DA.SetDataList(1, tensor.Shape);
            DA.SetData(2, tensor.BatchDim);
        }

        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.tensorflow_deconstruct;

        public override Guid ComponentGuid => new Guid("78bea7fc-0094-4fbd-9adf-2c594eab2a38");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion
    }
}
