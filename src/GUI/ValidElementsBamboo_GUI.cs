/*
 * A sub-component that builds a bamboo Member from three equal-length integer lists, s, s0 and s1,
 * and reports which culms of a bamboo stock can take it. It outputs the culm indices together with
 * the member, which the bamboo update unit accepts as its member input.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class ValidElementsBamboo_GUI : SubComponent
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
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Valid Elements.");
            unit.Icon = Properties.Resources.Plugin_Symbols_222_13;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Stock", "S", "Stock of building elements.");
            unit.RegisterInputParam(new Param_Integer(), "s", "s", "s", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "s0", "s0", "s0", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "s1", "s1", "s1", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Integer(), "Elements", "N", "Possible bamboo elements.");
            unit.RegisterOutputParam(new Param_Pug(), "Member", "M", "Bamboo member.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug gh_stock = null;
            List<int> s = new List<int>();
            List<int> s0 = new List<int>();
            List<int> s1 = new List<int>();
            // The stock must be a Stock_Bamboo and all three lists must be present; otherwise the
            // solve returns a warning and no output.
            if (!DA.GetData(0, ref gh_stock) || !(gh_stock?.Value is Stock_Bamboo stock)
                || !DA.GetDataList(1, s) || !DA.GetDataList(2, s0) || !DA.GetDataList(3, s1))
            {
                msg = "Check the bamboo stock and s, s0 and s1. ";
                return;
            }
            // The lists are parallel; for example, an s with 3 entries needs 3 entries in s0 and 3
            // in s1.
            if (s.Count != s0.Count || s.Count != s1.Count)
            {
                msg = "s, s0 and s1 must have the same length. ";
                return;
            }
            Member member = new Member(0, s, s0, s1);
            // A culm index is listed when Check on the member returns a non-empty collection, so
            // the indices come out in ascending order. With no matches the list is empty, but the
            // member is still output.
            DA.SetDataList(0, Enumerable.Range(0, stock.Culms.Count).Where(i => stock.Culms[i].Check(member).Count > 0));
            DA.SetData(1, member);
        }
    }
}
