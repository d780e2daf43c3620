/*
 * Defines the Conv2DTranspose option of a switchable layer component. Setup registers ten inputs
 * in a fixed order: parent, filters, kernel, stride and padding first, then activation in a
 * collapsed menu, then kernel and bias initializers with their values in a second collapsed menu.
 * The solve itself is handed to LayerConv2D_GUI.Solve with a true flag, so the input order here
 * must match what that shared routine reads by index.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Pug.UIWidgets;
using Pug.Utilities;

using Layer = Pug.Neural_Networks.Layer;

using static Tensorflow.Binding;
using static Tensorflow.KerasApi;

using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using static Tensorflow.Keras.Layers.LayersApi;

using System.Drawing;
using Pug.Properties;
using Pug.Neural_Networks;

namespace Pug.GUI
{
    public class LayerConv2DTranspose_GUI : SubComponent
    {
        public override string name() => "Conv2DTranspose Layer";

        public override string display_name() => "Conv2DTrans";

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(name(), display_name(), "Construct a conv2Dtranspose layer.", null);
            unit.Icon = Resources.Keras_Layer;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Parent ", "P", "Parent layer.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Integer(), "Filters", "F", "Number of units of dense layer.", GH_ParamAccess.item);
            // Kernel and stride are lists, so each can give a size per dimension; both are
            // optional, so leaving them out is allowed.
            unit.RegisterInputParam(new Param_Integer(), "Kernel", "K", "Kernel size. 5x5 by default.", GH_ParamAccess.list);
            unit.Inputs[2].Parameter.Optional = true;
            unit.RegisterInputParam(new Param_Integer(), "Stride", "Str", "Stride size. 1x1 by default.", GH_ParamAccess.list);
            unit.Inputs[3].Parameter.Optional = true;

            // Padding is picked from the PaddingType enum through an index-to-name choice list,
            // the same way as the activation and initializer inputs.
            unit.RegisterInputParam(new Param_Integer(), "Padding", "P", HelperLibrary.DescriptionTypes(typeof(PaddingType)), GH_ParamAccess.item);
            unit.Inputs[4].EnumInput = HelperLibrary.ListTypes(typeof(PaddingType));

            unit.Inputs[4].Parameter.Optional = true;

            // Registering the output here does not shift the input indices, which keep counting
            // from the inputs alone.
            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");

            
            // Activator takes input index 5, which the loop below places in the Activation menu.
            unit.RegisterInputParam(new Param_Integer(), "Activator", "Activator", HelperLibrary.DescriptionTypes(typeof(ActivationType)), GH_ParamAccess.item);
            unit.Inputs[5].EnumInput = HelperLibrary.ListTypes(typeof(ActivationType));
            unit.Inputs[5].Parameter.Optional = true;

            var menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Activation";
            // Both menus start collapsed, so only the first five inputs show until a menu is
            // opened.
            menu.Collapse();
            unit.AddMenu(menu);

            // The loop runs once, for index 5 alone.
            for (int i = 5; i <= 5; i++)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }

            
            unit.RegisterInputParam(new Param_Integer(), "Kernel initializer", "Kernel", HelperLibrary.DescriptionTypes(typeof(InitializerType)), GH_ParamAccess.item);
            unit.Inputs[6].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[6].Parameter.Optional = true;

            // Each initializer is followed by a list of numbers for it; the description lists the
            // default values per initializer type.
            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[7].Parameter.Optional = true;


            unit.RegisterInputParam(new Param_Integer(), "Bias initializer", "Bias", HelperLibrary.DescriptionTypes(typeof(InitializerType)), GH_ParamAccess.item);
            unit.Inputs[8].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[8].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[9].Parameter.Optional = true;


            // The variable is reused for a second menu that holds indices 6 to 9: kernel
            // initializer, its values, bias initializer and its values.
            menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Initializers";
            menu.Collapse();
            unit.AddMenu(menu);

            for (int i = 6; i <= 9; i++)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            // The final true argument is the only thing that sets this option apart from the plain
            // Conv2D layer.
            LayerConv2D_GUI.Solve(DA, out msg, out level, true);
        }
    }
}
