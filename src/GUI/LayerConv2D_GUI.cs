/*
 * Builds the Conv2D sub-unit of the layer switcher. Setup registers ten inputs in a fixed order
 * and groups the activation and initializer inputs into two collapsed menus, and Solve reads them
 * back by the same indices. Solve checks the parent, filters, kernel, stride and padding in turn,
 * and hands inputs 5 to 9 to LayerDense_GUI.GetActivationAndInitializers. It then outputs a new
 * layer whose upstream list is the parent's list with the parent appended. A failed check returns
 * a warning text and leaves the output unset, and the hosting component turns that text into a
 * runtime message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class LayerConv2D_GUI : SubComponent
    {
        public override string name()
        {
            return "Conv2D Layer";
        }

        public override string display_name()
        {
            return "Conv2D";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            // The unit is registered under name(), and the host switcher compares the active
            // unit's name with name() when solving, so both must come from the same method.
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct a conv2D layer.",
              null)
            { Icon = Properties.Resources.Keras_Layer };
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {
        }

        protected void Setup(EvaluationUnit unit)
        {
            // Input indices follow registration order: 0 parent, 1 filters, 2 kernel, 3 stride, 4
            // padding, then 5 to 9 below. Solve and GetActivationAndInitializers read by these
            // numbers, so inserting or reordering an input shifts every later index.
            unit.RegisterInputParam(
            new Param_Pug(),
            "Parent ",
            "P",
            "Parent layer.",
            GH_ParamAccess.item);

            unit.RegisterInputParam(
            new Param_Integer(),
            "Filters",
            "F",
            "Number of units of dense layer.",
            GH_ParamAccess.item);

            // A list with one entry per dimension; marked optional, so an unconnected input
            // reaches Solve as an empty list.
            unit.RegisterInputParam(new Param_Integer(), "Kernel", "K", "Kernel size. 5x5 by default.", GH_ParamAccess.list);
            unit.Inputs[2].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Integer(), "Stride", "Str", "Stride size. 1x1 by default.", GH_ParamAccess.list);
            unit.Inputs[3].Parameter.Optional = true;

            unit.RegisterInputParam(
              new Param_Integer(),
              "Padding",
              "P",
              HelperLibrary.DescriptionTypes(typeof(PaddingType)),
              GH_ParamAccess.item);
            // The padding value still arrives as an integer; Solve checks it with Enum.IsDefined
            // before casting it to PaddingType.
            unit.Inputs[4].EnumInput = HelperLibrary.ListTypes(typeof(PaddingType));
            unit.Inputs[4].Parameter.Optional = true;

            // Registering the output between inputs does not shift input numbering; the activator
            // below is still input 5.
            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");


            //Menu 1
            unit.RegisterInputParam(
              new Param_Integer(),
              "Activator",
              "Activator",
              HelperLibrary.DescriptionTypes(typeof(ActivationType)),
              GH_ParamAccess.item);
            unit.Inputs[5].EnumInput = HelperLibrary.ListTypes(typeof(ActivationType));
            unit.Inputs[5].Parameter.Optional = true;

            var menu1 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu1.Name = "Activation";
            menu1.Collapse();
            unit.AddMenu(menu1);
            // Only input 5 goes into the Activation menu; the loop bounds must track the indices
            // registered above.
            for (int i = 5; i <= 5; i++)
                menu1.RegisterInputPlug(unit.Inputs[i]);


            //Menu 2
            unit.RegisterInputParam(
              new Param_Integer(),
              "Kernel initializer",
              "Kernel",
              HelperLibrary.DescriptionTypes(typeof(InitializerType)),
              GH_ParamAccess.item);
            unit.Inputs[6].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[6].Parameter.Optional = true;

            // Each initializer is followed by its list of values, so the kernel pair is inputs 6
            // and 7 and the bias pair is 8 and 9. This matches the i+1 to i+4 offsets
            // GetActivationAndInitializers reads from i = 5.
            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[7].Parameter.Optional = true;

            unit.RegisterInputParam(
              new Param_Integer(),
              "Bias initializer",
              "Bias",
              HelperLibrary.DescriptionTypes(typeof(InitializerType)),
              GH_ParamAccess.item);
            unit.Inputs[8].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[8].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[9].Parameter.Optional = true;

            var menu2 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu2.Name = "Initializers";
            menu2.Collapse();
            unit.AddMenu(menu2);
            // Inputs 6 through 9 go into the Initializers menu as one block.
            for (int i = 6; i <= 9; i++)
                menu2.RegisterInputPlug(unit.Inputs[i]);
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            // Passes false, so this unit always builds a plain Conv2DLayer.
            Solve(DA, out msg, out level, false);
        }

        /// <summary>
        /// Reads the inputs both convolution units register alike and outputs a Conv2D layer, or a
        /// Conv2DTranspose layer when transpose is true. Empty kernel and stride lists stay null
        /// (5x5 and 1x1); padding is valid when empty.
        /// </summary>
        internal static void Solve(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level, bool transpose)
        {
            msg = "";
            // Warning is the level for every failure below; msg stays empty on success, which the
            // host reads as no message.
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            int filters = 0;
            List<int> kernel_size = new List<int>();
            List<int> strides = new List<int>();
            int padding = 0;

            // The parent input must hold a Layer value; the pattern binds parent for the ID and
            // upstream list used at the end.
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
            // The return values are ignored so that empty kernel and stride lists are allowed, and
            // only the entries present are checked; for example, kernel [3, 0] fails while []
            // passes.
            DA.GetDataList(2, kernel_size);
            DA.GetDataList(3, strides);
            if (kernel_size.Any(x => x <= 0) || strides.Any(x => x <= 0))
            {
                msg = "Check kernel and stride. ";
                return;
            }
            // An empty padding input leaves padding at 0. Because || evaluates left to right, the
            // activator and initializers are read first, and the padding check runs only when they
            // are valid; either failure gives the same combined message.
            DA.GetData(4, ref padding);
            if (!LayerDense_GUI.GetActivationAndInitializers(DA, 5, out var activator, out var kernel_initializer, out var bias_initializer)
                || !Enum.IsDefined(typeof(PaddingType), padding))
            {
                msg = "Check padding, activator and initializers. ";
                return;
            }

            // An empty list becomes null, which is what the layer constructors receive when
            // nothing was given.
            var kernel = kernel_size.Count == 0 ? null : kernel_size;
            var stride = strides.Count == 0 ? null : strides;
            // The parent's upstream list is copied and the parent is appended, so the parent's own
            // list is unchanged; for example, a parent with upstream [Input] gives [Input,
            // parent].
            var upstream = new List<Layer>(parent.UpstreamLayers) { parent };
            // The transpose flag chooses the layer type and which GetPadding converts the padding;
            // all other arguments are identical.
            if (transpose)
                DA.SetData(0, new Conv2DTransposeLayer(parent.ID, filters, kernel, stride, Conv2DTransposeLayer.GetPadding((PaddingType)padding),
                    upstream, Layer.GetActivation(activator), activator, kernel_initializer, bias_initializer));
            else
                DA.SetData(0, new Conv2DLayer(parent.ID, filters, kernel, stride, Conv2DLayer.GetPadding((PaddingType)padding),
                    upstream, Layer.GetActivation(activator), activator, kernel_initializer, bias_initializer));
        }
    }
}
