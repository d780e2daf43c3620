/*
 * Supplies Grasshopper with this assembly's metadata (name, 16-pixel icon from embedded resources,
 * description, identifier, author fields and version) through read-only overrides of
 * GH_AssemblyInfo.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Pug
{
    public class PugRH8Info : GH_AssemblyInfo
    {
        public override string Name => "Pug";

        public override Bitmap Icon => Properties.Resources.Plugin_Symbols_16;

        public override string Description => "This plugins implements the Machine Learning library Tensorflow.NET in Grasshopper to provide some Machine Learning functionalities. Additional components to analyze problems related to circularity of building materials are included.";

        /// <summary>
        /// Each read builds a new Guid from the same literal, so the identifier stays constant
        /// across calls.
        /// </summary>
        public override Guid Id => new Guid("88ffc662-4fb6-49d1-a2a9-e6dac8b8b2f2");

        public override string AuthorName => "Alex Sample";

        public override string AuthorContact => "contact@plugin-author.example";

        public override string AssemblyVersion => "1.1.3";
    }
}
