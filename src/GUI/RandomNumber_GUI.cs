/*
 * Outputs one random integer between Min and Max, both inclusive, each time the component solves.
 * Both bounds must arrive or nothing is output. A fresh Random is created per solve, so
 * recomputing with the same inputs usually gives a different number.
 */
using System;
using Grasshopper.Kernel;
using Pug.Neural_Networks;


namespace Pug.GUI
{
    public class RandomNumber_GUI : GH_Component
    {

        public RandomNumber_GUI() : base("Random Number", "Random", "A different random number is genearated each time.", "Pug", "6. Utilities")
        {
        }

        #region UI
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Minimum", "Min", "Lower Bound.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Maximum", "Max", "Uppero Bound.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Seed", "Seed", "Random Seed.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Random", "Rnd", "Output random number.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int valMin = 0, valMax = 0;

            if (!DA.GetData(0, ref valMin))
            {
                return;
            }
            if (!DA.GetData(1, ref valMax))
            {
                return;
            }

            // Created without arguments, so no input fixes the sequence.
            Random rnd = new Random();
            // Next excludes its upper bound, so +1 makes Max reachable: Min 1, Max 6 gives 1 to 6.
            // If Min exceeds Max, Random.Next throws ArgumentOutOfRangeException.
            int rndOutput = rnd.Next(valMin, valMax+1);
            DA.SetData(0, rndOutput);
        }

        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.random_number;

        public override Guid ComponentGuid => new Guid("e6cec27c-9fb5-4a09-89a0-61f5046293bc");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        #endregion
    }
}
