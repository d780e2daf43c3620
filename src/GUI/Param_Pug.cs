/*
 * Defines the Grasshopper parameter that carries GH_Pug-wrapped objects, such as tensors, between
 * the plugin's components. Values cannot be set through the parameter's prompts, because both
 * prompts cancel. Incoming data is turned into GH_Pug by PreferredCast, which either wraps an
 * IGrassPug directly or unwraps goo first.
 */
using Pug.Utilities;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;


namespace Pug.GUI
{
    public class Param_Pug : GH_PersistentParam<GH_Pug>
    {
        public Param_Pug() : base("Pug Object", "Pug Object", "Pug Object (Agents, etc.)", "Pug", "0. Params")
        {
        }

        #region boilerplate
        public override IEnumerable<string> Keywords => new[] { "rf", "object" };

        public override Guid ComponentGuid => new Guid("{355bdcb1-ae2a-4a23-bc05-8470bbc4d1bd}");

        /// <summary>
        /// Returning cancel leaves the stored values unchanged, so values can only arrive through
        /// wires.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Pug> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Pug value)
        {
            return GH_GetterResult.cancel;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Pug.Properties.Resources.Plugin_Symbols_222_16;

        /// <summary>
        /// Order matters: a raw IGrassPug is wrapped as is. Other goo is unwrapped through its
        /// Value and cast to IGrassPug.
        /// </summary>
        protected override GH_Pug PreferredCast(object data)
        {
            if (data is IGrassPug)
            {
                return new GH_Pug((IGrassPug)data);
            }
            else if (data is IGH_Goo)
            {
                return new GH_Pug((IGrassPug)(data as GH_Goo<object>).Value);
            }
            // Anything that is neither IGrassPug nor goo ends here.
            throw new Exception("Cast to IGrassPug impossible.");
        }
        #endregion

    }
}
