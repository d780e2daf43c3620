/*
 * Creates and resets a CartPole environment when Reset is true, and outputs it with its current
 * state as a list of numbers. The environment is kept in the cp field, so it survives between
 * solutions. Later solutions with Reset false pass the same object on, and downstream Step
 * components change it in place. Until Reset has been true once, Env is output as null and State
 * as an empty list.
 */
using Pug.Utilities;
using System;
using Grasshopper;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using NumSharp;
using static Pug.Environments.CartPoleEnv;
using Rhino;
using Pug;
using Pug.UIWidgets;
using Pug.Environments;
using Pug.Properties;

namespace Pug.GUI
{
    public class CartPole_Create_GUI : GH_Component
    {
        /// <summary>
        /// Null until the first solution with Reset true; each later true replaces it with a new
        /// environment.
        /// </summary>
        private CartPoleEnv cp;

        public CartPole_Create_GUI()
          : base("Reset Env", "Reset Env",
              "Create CartPole Environment",
              "Pug", "3. Environments")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Reset", "R", "True or false", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Env", "E", "Environment object", GH_ParamAccess.item);
            pManager.AddNumberParameter("State", "S", "State param list", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> state = new List<double>();

            bool reset = false;
            // With no Reset value the component sets no outputs, so downstream components get
            // nothing.
            if (!DA.GetData(0, ref reset))
            {
                return;
            }

            if (reset)
            {
                cp = new CartPoleEnv();
                cp.Reset();
            }

            // With Reset false the running episode goes on, and its current state is output.
            if (cp != null)
            {
                state = Helper.numSharpNDArray_to_list(cp.state);
            }

            DA.SetData(0, cp);
            DA.SetDataList(1, state);

        }


        protected override System.Drawing.Bitmap Icon => Resources.Plugin_Symbols_222_6;


        public override Guid ComponentGuid
        {
            get { return new Guid("56864f10-8424-4ae4-bbee-bace0c9f4101"); }
        }
    }

}
