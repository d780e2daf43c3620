/*
 * Builds the Dense sub-unit of the layer switcher and holds the shared reader for the activation
 * and initializer inputs. Setup registers the parent, the size, then the activator and two
 * initializer/value pairs in two collapsed menus. SolveInstance validates the parent and a
 * positive size, reads inputs 2 to 6 through GetActivationAndInitializers, and outputs a
 * DenseLayer chained after the parent. The Conv2D unit calls the same reader with a start index of
 * 5, so both units must keep those five inputs in the same relative order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;
using Tensorflow;

namespace Pug.GUI
{
    public class LayerDense_GUI : SubComponent
    {
        public override string name()
        {
            return "Dense Layer";
        }

        public override string display_name()
        {
            return "Dense";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var unit = new EvaluationUnit(
              name(),
              display_name(),
              "Construct dense layer.",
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
            // Indices: 0 parent, 1 size, 2 activator, 3 kernel initializer, 4 its values, 5 bias
            // initializer, 6 its values.
            unit.RegisterInputParam(
            new Param_Pug(),
            "Parent ",
            "P",
            "Parent layer.",
            GH_ParamAccess.item);

            unit.RegisterInputParam(
            new Param_Integer(),
            "Size",
            "S",
            "Number of units of dense layer.",
            GH_ParamAccess.item);

            unit.RegisterOutputParam(new Param_Pug(), "Layer", "L", "Dense Layer");

            unit.RegisterInputParam(
              new Param_Integer(),
              "Activator",
              "Activator",
              HelperLibrary.DescriptionTypes(typeof(ActivationType)),
              GH_ParamAccess.item);
            unit.Inputs[2].EnumInput = HelperLibrary.ListTypes(typeof(ActivationType));
            unit.Inputs[2].Parameter.Optional = true;

            var menu1 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu1.Name = "Activation";
            menu1.Collapse();
            unit.AddMenu(menu1);
            // The Activation menu holds only input 2.
            for (int i = 2; i <= 2; i++)
                menu1.RegisterInputPlug(unit.Inputs[i]);


            //Menu 2

            unit.RegisterInputParam(
              new Param_Integer(),
              "Kernel initializer",
              "Kernel",
              HelperLibrary.DescriptionTypes(typeof(InitializerType)),
              GH_ParamAccess.item);
            unit.Inputs[3].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[3].Parameter.Optional = true;

            // These values belong to the kernel initializer; GetActivationAndInitializers expects
            // them directly after the initializer index.
            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[4].Parameter.Optional = true;

            unit.RegisterInputParam(
              new Param_Integer(),
              "Bias initializer",
              "Bias",
              HelperLibrary.DescriptionTypes(typeof(InitializerType)),
              GH_ParamAccess.item);
            unit.Inputs[5].EnumInput = HelperLibrary.ListTypes(typeof(InitializerType));
            unit.Inputs[5].Parameter.Optional = true;

            unit.RegisterInputParam(new Param_Number(), "Values", "Values", Layer.GetInitializersDefaultValues(), GH_ParamAccess.list);
            unit.Inputs[6].Parameter.Optional = true;

            var menu2 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu2.Name = "Initializers";
            menu2.Collapse();
            unit.AddMenu(menu2);
            // Inputs 3 to 6 form the Initializers menu, in the order the reader expects.
            for (int i = 3; i <= 6; i++)
                menu2.RegisterInputPlug(unit.Inputs[i]);
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug parent_goo = new GH_Pug();
            int size = 0;

            if (!DA.GetData(0, ref parent_goo) || !(parent_goo.Value is Layer parent))
            {
                msg = "Parent is not a layer. ";
                return;
            }
            // The size input is required and must be at least 1; an unconnected input makes
            // GetData return false.
            if (!DA.GetData(1, ref size) || size <= 0)
            {
                msg = "Check size. ";
                return;
            }
            // A start index of 2 makes the reader use inputs 2 through 6.
            if (!GetActivationAndInitializers(DA, 2, out var activator, out var kernel_initializer, out var bias_initializer))
            {
                msg = "Check activator and initializers. ";
                return;
            }

            // The upstream list is a fresh copy of the parent's list with the parent appended. The
            // activator enum is passed both as it is and converted by Layer.GetActivation.
            DA.SetData(0, new DenseLayer(parent.ID, size, new List<Layer>(parent.UpstreamLayers) { parent },
                Layer.GetActivation(activator), activator, kernel_initializer, bias_initializer));
        }

        /// <summary>
        /// Reads the activator at index i, then the kernel and bias initializers, each followed by
        /// its values; false when an integer lies outside its enum. Missing values take the
        /// defaults Layer.GetInitializersDefaultValues states.
        /// </summary>
        internal static bool GetActivationAndInitializers(IGH_DataAccess DA, int i, out ActivationType activator,
            out IInitializer kernel_initializer, out IInitializer bias_initializer)
        {
            // Zero stays when an optional input is empty, because GetData leaves the ref value
            // unchanged on failure, so a missing input maps to enum value 0.
            int activator_index = 0, kernel_index = 0, bias_index = 0;
            List<double> kernel_values = new List<double>();
            List<double> bias_values = new List<double>();
            DA.GetData(i, ref activator_index);
            DA.GetData(i + 1, ref kernel_index);
            DA.GetDataList(i + 2, kernel_values);
            DA.GetData(i + 3, ref bias_index);
            DA.GetDataList(i + 4, bias_values);
            // Casting and building the initializers happen before the enum check, so all three out
            // values are assigned even when the method returns false. Callers must check the
            // result before using them.
            activator = (ActivationType)activator_index;
            kernel_initializer = Layer.GetInitializer((InitializerType)kernel_index, kernel_values);
            bias_initializer = Layer.GetInitializer((InitializerType)bias_index, bias_values);
            // For example, an activator of 99 that is not defined in ActivationType makes the
            // result false, and the caller reports a warning.
            return Enum.IsDefined(typeof(ActivationType), activator_index) && Enum.IsDefined(typeof(InitializerType), kernel_index)
                && Enum.IsDefined(typeof(InitializerType), bias_index);
        }
    }
}
