/*
 * Takes a CartPole environment from its input and outputs the geometry that its Render call builds
 * for the environment's current state. The value wrapped in the GH_Pug goo is cast straight to
 * CartPoleEnv, so the input must hold a CartPoleEnv.
 */
using Pug.Utilities;
using Pug;
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using NumSharp;
using static Pug.Environments.CartPoleEnv;
using Rhino;
using Pug.UIWidgets;
using Pug.Environments;
using Pug.Properties;

namespace Pug.GUI
{
    public class CartPole_Render_GUI : GH_Component
    {
        public CartPole_Render_GUI()
          : base("Render", "Render",
              "Render current state of CartPole Environment",
              "Pug", "3. Environments")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Env", "E", "Environment object", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Rendered geometry", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
       
            GH_Pug env_goo = new GH_Pug();
            if (!DA.GetData(0, ref env_goo))
            {
                return;
            }

            // Stops with no output when the goo or its wrapped value is null, as happens with a
            // Create component that hasn't been reset yet.
            if (env_goo is null || env_goo.Value is null)
            {
                return;
            }

            CartPoleEnv cp = (CartPoleEnv)env_goo.Value;

            // Renders cp.state, the state the last Reset or Step left, using the "human" mode
            // string.
            var list = cp.Render(cp.state, "human");

            DA.SetDataList(0, list);

        }

        protected override System.Drawing.Bitmap Icon => Resources.Plugin_Symbols_222_4;

        public override Guid ComponentGuid
        {
            get { return new Guid("c6460d31-a8c2-435c-8e9f-5f495b74888d"); }
        }
    }
}
