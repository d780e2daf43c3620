/*
 * Blocks the solving thread for the given number of milliseconds and outputs nothing. The Trigger
 * input is never read. Wiring it only makes the component solve again when upstream data changes,
 * so the pause follows that data.
 */
using System;
using System.Threading;
using Grasshopper.Kernel;


namespace Pug.GUI
{
    public class SleepThread_GUI : GH_Component
    {

        public SleepThread_GUI() : base("Sleep Thread", "Sleep", "Sleep thread by a given amount of miliseconds.", "Pug", "6. Utilities")
        {
        }

        #region UI
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access hands over the whole input at once, whatever its structure.
            pManager.AddGenericParameter("Trigger", "Trigger", "Trigger sleep time.", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Sleep time", "Time", "Time in miliseconds.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int time = 0;

            if (!DA.GetData(1, ref time))
            {
                return;
            }

            // This blocks the thread the solve runs on. Thread.Sleep treats 0 as giving up the
            // time slice and -1 as waiting forever. Other negatives throw
            // ArgumentOutOfRangeException.
            Thread.Sleep(time);
        }

        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.sleep_thread;

        public override Guid ComponentGuid => new Guid("392edd09-accb-47fe-848d-1c6d9d6134a6");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        #endregion
    }
}
