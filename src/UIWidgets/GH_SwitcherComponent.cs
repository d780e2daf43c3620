using System;
using System.Linq;
using Grasshopper.Kernel;

namespace Pug.UIWidgets
{
    /// <summary>
    /// A component whose parameters are its own followed by those of the active evaluation unit,
    /// so DA indices of a unit's parameters run on from the component's own.
    /// </summary>
    public abstract class GH_SwitcherComponent : GH_Component
    {
        private int ownInputs;
        private int ownOutputs;
        private EvaluationUnit activeUnit;

        protected GH_SwitcherComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public EvaluationUnitManager EvaluationUnits { get; private set; }

        /// <summary>
        /// The title of the canvas menu that switches units.
        /// </summary>
        public virtual string UnitMenuName => "Evaluation Units";

        /// <summary>
        /// The unit active after construction; null means the first one registered.
        /// </summary>
        protected virtual string DefaultEvaluationUnit => null;

        /// <summary>
        /// Registers the component's own parameters, then the units, then activates the default.
        /// </summary>
        protected override void PostConstructor()
        {
            base.PostConstructor();
            ownInputs = Params.Input.Count;
            ownOutputs = Params.Output.Count;
            EvaluationUnits = new EvaluationUnitManager();
            RegisterEvaluationUnits(EvaluationUnits);
            SwitchUnit(DefaultEvaluationUnit ?? EvaluationUnits.Units[0].Name);
        }

        protected abstract void RegisterEvaluationUnits(EvaluationUnitManager mngr);

        /// <summary>
        /// Does what choosing a unit in the canvas menu does: the named unit's parameters replace
        /// those of the active one.
        /// </summary>
        public void SwitchUnit(string name)
        {
            EvaluationUnit unit = EvaluationUnits.Units.FirstOrDefault(u => u.Name == name)
                ?? throw new ArgumentException("No evaluation unit named " + name + " in " + Name);
            Params.Input.RemoveRange(ownInputs, Params.Input.Count - ownInputs);
            Params.Output.RemoveRange(ownOutputs, Params.Output.Count - ownOutputs);
            Params.Input.AddRange(unit.Inputs.Select(plug => plug.Parameter));
            Params.Output.AddRange(unit.Outputs.Select(plug => plug.Parameter));
            activeUnit = unit;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SolveInstance(DA, activeUnit);
        }

        protected abstract void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit);
    }
}
