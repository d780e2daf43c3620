/*
 * Loads the CIFAR10 data set into four tensors when the boolean input is true and sends them to
 * four outputs. The tensors stay in a field between solves. A later solve with the toggle false
 * sends the last loaded set again instead of loading it anew. Until the first load, the array
 * holds four null entries, and those nulls are what the outputs receive.
 */
using System;
using Grasshopper.Kernel;
using Pug.Neural_Networks;


namespace Pug.GUI
{
    public class CIFAR10_GUI : GH_Component
    {
        /// <summary>
        /// Entry i feeds output i: train inputs, train labels, test inputs, test labels. Replacing
        /// the array on a load swaps all four outputs together.
        /// </summary>
        Tensor[] cifar_tensors = new Tensor[4];

        public CIFAR10_GUI() : base("CIFAR10", "CIFAR10", "Get CIFAR10 database.", "Pug", "6. Utilities")
        {
        }

        #region UI
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("run", "run", "run", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "XTrain", "XTrain", "Input tensors of the training data.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Pug(), "YTrain", "YTrain", "Output tensors of the training data.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Pug(), "XTest", "XTest", "Input tensors of the test data.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Pug(), "YTest", "YTest", "Output tensors of the test data.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run_toggle = false;

            // With no run value, the solve ends before any output is set.
            if (!DA.GetData(0, ref run_toggle))
            {
                return;
            }

            // False skips loading but still reaches the SetData calls below, so the earlier result
            // keeps flowing downstream.
            if (run_toggle)
            {
                cifar_tensors = Tensor.GetCifar10();
            }

            DA.SetData(0, cifar_tensors[0]);
            DA.SetData(1, cifar_tensors[1]);
            DA.SetData(2, cifar_tensors[2]);
            DA.SetData(3, cifar_tensors[3]);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("201af5a4-e3b7-4ed9-8100-b4d44cb82e2a");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        #endregion
    }
}
