/*
 * Bamboo option of the Update Stock switcher. It takes a bamboo stock, a member and a culm index,
 * cuts the member from a copy of that culm, and outputs the copied stock with a reward. Problems
 * are reported back through msg, which the hosting switcher turns into a warning.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class UpdateStockBamboo_GUI_OBSOLETE : SubComponent
    {
        /// <summary>
        /// The switcher compares this name with the selected unit's name to route the solve here.
        /// </summary>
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
            unit.Icon = Properties.Resources.Plugin_Symbols_222_17;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {
        }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Stock", "S", "Stock of building elements.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "Member", "M", "Bamboo member.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of bamboo element from stock.", GH_ParamAccess.item);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug gh_stock = null;
            GH_Pug gh_member = null;
            int index = 0;
            // The || chain stops at the first failure, so the pattern variables stock and member
            // are used only once every check has passed. Valid indices run from 0 to Culms.Count -
            // 1.
            if (!DA.GetData(0, ref gh_stock) || !(gh_stock?.Value is Stock_Bamboo stock) || !DA.GetData(1, ref gh_member)
                || !(gh_member?.Value is Member member) || !DA.GetData(2, ref index) || index < 0 || index >= stock.Culms.Count)
            {
                msg = "Check the bamboo stock, the member and the culm index. ";
                return;
            }
            // Stock_Bamboo copies the culms, so the input stock stays as it was.
            Stock_Bamboo updated = new Stock_Bamboo(stock.Culms);
            // Free length is measured before Cut, so the reward is relative to what the culm held
            // beforehand.
            double available = updated.Culms[index].Available.Sum(x => x.Length);
            if (!updated.Culms[index].Cut(member))
            {
                msg = $"Culm {index} has no place for the member. ";
                // A failed cut leaves both outputs unset.
                return;
            }
            DA.SetData(0, updated);
            // The reward is the share of the culm's free length that the member uses, e.g.
            // available pieces of 2.0 and 1.0 and a member of 1.5 give 1.5 / 3.0 = 0.5.
            DA.SetData(1, member.Length / available);
        }
    }
}
