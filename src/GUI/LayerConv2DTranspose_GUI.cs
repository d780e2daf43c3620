using System;
using System.Collections.Generic;
using System.Linq;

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
    /// <summary>
    /// Sub-option for a transposed 2D convolution layer, with activation and initializers in
    /// collapsible menus.
    /// </summary>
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
            unit.RegisterInputParam(new Param_Integer(), "Kernel", "K", "Kernel size. 5x5 by default.", GH_ParamAccess.list);
            unit.Inputs[2].Parameter.Optional = true;
            unit.RegisterInputParam(new Param_Integer(), "Stride", "Str", "Stride size. 1x1 by default.", GH_ParamAccess.list);
            unit.Inputs[3].Parameter.Optional = true;

            // The padding integer indexes PaddingType, so values outside that enum have no
            // meaning.
            unit.RegisterInputParam(new Param_Integer(), "Padding", "P", HelperLibrary.DescriptionTypes(typeof(PaddingType)), GH_ParamAccess.item);
            unit.Inputs[4].EnumInput = HelperLibrary.ListTypes(typeof(PaddingType));

            unit.Inputs[4].Parameter.Optional = true;

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");

            
            // Activation is registered after the output, but input indices run on from the padding
            // input, so it is input 5.
            unit.RegisterInputParam(new Param_Integer(), "Activator", "Activator", HelperLibrary.DescriptionTypes(typeof(ActivationType)), GH_ParamAccess.item);
            unit.Inputs[5].EnumInput = HelperLibrary.ListTypes(typeof(ActivationType));
            unit.Inputs[5].Parameter.Optional = true;

            var menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Activation";
            menu.Collapse();
            unit.AddMenu(menu);

            // The loop covers input 5 only, placing just the activation in this menu.
            for (int i = 5; i <= 5; i++)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }

            
            unit.RegisterInputParam(new Param_Integer(), "Kernel initializer", "Kernel", HelperLibrary.DescriptionTypes(typeof(InitializerType)), GH_ParamAccess.item);
            unit.Inputs[6].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[6].Parameter.Optional = true;

            // The values list goes with the kernel initializer just before it; its description
            // comes from the layer's defaults.
            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[7].Parameter.Optional = true;


            unit.RegisterInputParam(new Param_Integer(), "Bias initializer", "Bias", HelperLibrary.DescriptionTypes(typeof(InitializerType)), GH_ParamAccess.item);
            unit.Inputs[8].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[8].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[9].Parameter.Optional = true;


            menu = new GH_ExtendableMenu(0, "Extendable Menu");
            menu.Name = "Initializers";
            menu.Collapse();
            unit.AddMenu(menu);

            // Inputs 6 to 9 are the kernel and bias initializer pairs, all placed in the
            // initializers menu.
            for (int i = 6; i <= 9; i++)
            {
                menu.RegisterInputPlug(unit.Inputs[i]);
            }
        }

        /// <summary>
        /// Empty kernel and stride lists stay null (5x5 and 1x1); padding is valid when empty.
        /// Integers of padding, activator and initializers must lie in their enums.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            int filters = 0;
            List<int> kernel_size = new List<int>();
            List<int> strides = new List<int>();
            int padding = 0;
            int activator = 0;
            int kernel_initializer = 0;
            int bias_initializer = 0;
            List<double> kernel_values = new List<double>();
            List<double> bias_values = new List<double>();

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            if (!DA.GetData(1, ref filters) || filters <= 0)
            {
                msg = "Check filters. ";
                return;
            }
            DA.GetDataList(2, kernel_size);
            DA.GetDataList(3, strides);
            if (kernel_size.Any(x => x <= 0) || strides.Any(x => x <= 0))
            {
                msg = "Check kernel and stride. ";
                return;
            }
            DA.GetData(4, ref padding);
            DA.GetData(5, ref activator);
            DA.GetData(6, ref kernel_initializer);
            DA.GetDataList(7, kernel_values);
            DA.GetData(8, ref bias_initializer);
            DA.GetDataList(9, bias_values);
            if (!Enum.IsDefined(typeof(PaddingType), padding) || !Enum.IsDefined(typeof(ActivationType), activator) || !Enum.IsDefined(typeof(InitializerType), kernel_initializer) || !Enum.IsDefined(typeof(InitializerType), bias_initializer))
            {
                msg = "Check padding, activator and initializers. ";
                return;
            }

            DA.SetData(0, new Conv2DTransposeLayer(parent.ID, filters, kernel_size.Count == 0 ? null : kernel_size, strides.Count == 0 ? null : strides,
                Conv2DTransposeLayer.GetPadding((PaddingType)padding), new List<Layer>(parent.UpstreamLayers) { parent },
                Layer.GetActivation((ActivationType)activator), (ActivationType)activator,
                Layer.GetInitializer((InitializerType)kernel_initializer, kernel_values), Layer.GetInitializer((InitializerType)bias_initializer, bias_values)));
        }
    }
}
