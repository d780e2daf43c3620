/*
 * A sub-component for the Define Element switcher that turns four integers d0, d1, t0 and t1, plus
 * a list of node integers, into a bamboo Culm. registerEvaluationUnits registers the unit, and
 * Setup then adds its five inputs and one output. SolveInstance reads those inputs by position, in
 * the same order.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class DefineElementBamboo_GUI : SubComponent
    {
        public override string name()
        {
            return "Bamboo";
        }

        public override string display_name()
        {
            return "Bamboo";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Define Element.");
            unit.Icon = Properties.Resources.Plugin_Symbols_222_15;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Integer(), "d0", "d0", "d0");
            unit.RegisterInputParam(new Param_Integer(), "d1", "d1", "d1");
            unit.RegisterInputParam(new Param_Integer(), "t0", "t0", "t0");
            unit.RegisterInputParam(new Param_Integer(), "t1", "t1", "t1");
            unit.RegisterInputParam(new Param_Integer(), "nodes", "nodes", "nodes", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Element", "E", "Bamboo element.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            int d0 = 0, d1 = 0, t0 = 0, t1 = 0;
            List<int> nodes = new List<int>();
            // All four scalars are required. The first missing one short-circuits the rest, and
            // the solve returns with a warning and no element.
            if (!DA.GetData(0, ref d0) || !DA.GetData(1, ref d1) || !DA.GetData(2, ref t0) || !DA.GetData(3, ref t1))
            {
                msg = "Check d0, d1, t0 and t1. ";
                return;
            }
            // A missing node list and one with fewer than two entries are both rejected; for
            // example, nodes {0} gives the warning while {0, 5} passes.
            if (!DA.GetDataList(4, nodes) || nodes.Count < 2)
            {
                msg = "A culm needs at least two nodes. ";
                return;
            }
            DA.SetData(0, new Culm(d0, d1, t0, t1, nodes));
        }
    }
}
