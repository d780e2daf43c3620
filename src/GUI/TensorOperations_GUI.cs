/*
 * Provides one switchable component that combines every element of a tensor with a single number,
 * by addition, subtraction, multiplication or division. The main component fills its list of
 * sub-components in RegisterEvaluationUnits, and each one registers a unit named by its name(). On
 * solve, the active unit's name picks the sub-component. That sub-component calls
 * TensorOperation.Solve with its own arithmetic lambda and reports problems through out
 * parameters. The main component turns a non-empty message into a runtime message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Neural_Networks;
using Pug.UIWidgets;
using Pug.Utilities;


namespace Pug.GUI
{
    /////////////////////
    // 0. SubComponents

    /// <summary>
    /// The solve the four operations share: a new float tensor of the input's shape and batch,
    /// each element combined with the value; the input tensor is left unchanged.
    /// </summary>
    internal static class TensorOperation
    {
        /// <summary>
        /// An empty msg on return means success. Level is always Warning, so every failure the
        /// caller reports is a warning. The lambda gets the element first and the number second.
        /// </summary>
        public static void Solve(IGH_DataAccess DA, Func<float, float, float> operation, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug input = new GH_Pug();
            double value = 0;

            // The pattern match also rejects a GH_Pug that wraps something other than a tensor,
            // with the same message as a missing input.
            if (!DA.GetData(0, ref input) || !(input.Value is Tensor tensor))
            {
                msg = "Input tensor is null. ";
                return;
            }
            if (!DA.GetData(1, ref value))
            {
                msg = "Check input values. ";
                return;
            }

            // Byte tensors, such as the data sets' images, give a float tensor too.
            float[] values = tensor.Type == typeof(byte) ? tensor.Array.ToByteArray().Select(x => (float)x).ToArray() : tensor.Array.ToArray<float>();
            // The number arrives as a double and is narrowed to float for each element. For
            // example, elements 6 and 9 with Division and 3 give 2 and 3. Float division by 0
            // gives infinity, or NaN for 0/0, and raises no exception.
            DA.SetData(0, new Tensor(values.Select(x => operation(x, (float)value)).ToList(), tensor.Shape));
        }
    }

    /// <summary>
    /// Adds the number to every element.
    /// </summary>
    public class TensorOperationsAddition_GUI : SubComponent
    {

        public override string name() => "Tensor Addition";

        public override string display_name() => "Addition";

        /// <summary>
        /// The unit takes its name from name(), which is the key the main component matches on
        /// during solve.
        /// </summary>
        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Addition.");
            unit.Icon = Pug.Properties.Resources.tensor_addition;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        /// <summary>
        /// Nothing to restore when the component loads.
        /// </summary>
        public override void OnComponentLoaded()
        {

        }


        /// <summary>
        /// Every operation takes the same inputs: a tensor and a number, and gives back one
        /// tensor.
        /// </summary>
        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Tensor", "T", "Tensor");
            unit.RegisterInputParam(new Param_Number(), "Values", "Val", "Values to operate with the input tensor.");
            unit.RegisterOutputParam(new Param_Pug(), "Tensor", "T", "Tensor");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            TensorOperation.Solve(DA, (x, v) => x + v, out msg, out level);
        }

    }

    /// <summary>
    /// Divides every element by the number, element first.
    /// </summary>
    public class TensorOperationsDivision_GUI : SubComponent
    {

        public override string name() => "Tensor Division";

        public override string display_name() => "Division";

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Division.");
            unit.Icon = Pug.Properties.Resources.tensor_division;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }


        /// <summary>
        /// Gives division the same tensor-and-number inputs as the other operations.
        /// </summary>
        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Tensor", "T", "Tensor");
            unit.RegisterInputParam(new Param_Number(), "Values", "Val", "Values to operate with the input tensor.");
            unit.RegisterOutputParam(new Param_Pug(), "Tensor", "T", "Tensor");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            TensorOperation.Solve(DA, (x, v) => x / v, out msg, out level);
        }

    }

    /// <summary>
    /// Multiplies every element by the number.
    /// </summary>
    public class TensorOperationsMultiplication_GUI : SubComponent
    {

        public override string name() => "Tensor Multiplication";

        public override string display_name() => "Multiplication";

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Multiplication.");
            unit.Icon = Pug.Properties.Resources.tensor_multiplication;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }


        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Tensor", "T", "Tensor");
            unit.RegisterInputParam(new Param_Number(), "Values", "Val", "Values to operate with the input tensor.");
            unit.RegisterOutputParam(new Param_Pug(), "Tensor", "T", "Tensor");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            TensorOperation.Solve(DA, (x, v) => x * v, out msg, out level);
        }

    }

    /// <summary>
    /// Subtracts the number from each element, so element 5 and number 2 give 3.
    /// </summary>
    public class TensorOperationsSubstraction_GUI : SubComponent
    {

        public override string name() => "Tensor Substraction";

        public override string display_name() => "Substraction";

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Substraction.");
            unit.Icon = Pug.Properties.Resources.tensor_substraction;
            mngr.RegisterUnit(unit);

            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }


        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Tensor", "T", "Tensor");
            unit.RegisterInputParam(new Param_Number(), "Values", "Val", "Values to operate with the input tensor.");
            unit.RegisterOutputParam(new Param_Pug(), "Tensor", "T", "Tensor");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            TensorOperation.Solve(DA, (x, v) => x - v, out msg, out level);
        }

    }


    /////////////////////
    // 1. Main Component

    public class TensorOperations_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// The order of additions sets the default unit, which is the first entry (addition). The
        /// list is empty until RegisterEvaluationUnits has run.
        /// </summary>
        private List<SubComponent> subcomponents_ = new List<SubComponent>();


        public override string UnitMenuName => "Type of Component";

        /// <summary>
        /// Indexes the list, so it needs RegisterEvaluationUnits to have filled it first.
        /// </summary>
        protected override string DefaultEvaluationUnit => subcomponents_[0].name();


        public TensorOperations_GUI() : base("Tensor Operations", "Operations", "Operate with tensors.", "Pug", "1. Neural Networks")
        {
            Hidden = true;
        }

        public override IEnumerable<string> Keywords => new[] { "tensor", "construct"};

        /// <summary>
        /// Left empty because each unit registers its own inputs and outputs in its Setup.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        /// <summary>
        /// Each sub-component registers its own unit and parameters on the manager in list order.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            subcomponents_.Add(new TensorOperationsAddition_GUI());
            subcomponents_.Add(new TensorOperationsSubstraction_GUI());
            subcomponents_.Add(new TensorOperationsMultiplication_GUI());
            subcomponents_.Add(new TensorOperationsDivision_GUI());

            foreach (var comp in subcomponents_)
            {
                comp.registerEvaluationUnits(mngr);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // With no active unit there is nothing to dispatch to, so no output is set.
            if (unit == null)
                return;

            foreach (var comp in subcomponents_)
            {
                // The first sub-component whose name equals the unit's name does the work. Every
                // later one is skipped by the return.
                if (unit.Name.Equals(comp.name()))
                {
                    comp.SolveInstance(DA, out string msg, out GH_RuntimeMessageLevel level);
                    // Sub-components leave msg empty on success, so only failures reach the
                    // canvas, with the suffix appended.
                    if (msg != "")
                        AddRuntimeMessage(level, msg + "It may cause errors.");
                    return;
                }
            }
            // Reached only if the unit's name matches no registered sub-component.
            throw new Exception("Invalid sub-component");
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("18ce2bdc-0bc1-4f21-a502-89dd017cb669");
    }
}
