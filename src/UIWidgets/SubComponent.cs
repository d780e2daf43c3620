using Grasshopper.Kernel;

namespace Pug.UIWidgets
{
    /// <summary>
    /// One evaluation unit of a switcher component: it registers the unit and solves it.
    /// </summary>
    public abstract class SubComponent
    {
        public abstract string name();

        public abstract string display_name();

        public abstract void registerEvaluationUnits(EvaluationUnitManager mngr);

        public abstract void OnComponentLoaded();

        /// <summary>
        /// Reads the unit's inputs and sets its outputs; a problem comes back as a message and
        /// its level, an empty message when there is none.
        /// </summary>
        public abstract void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level);
    }
}
