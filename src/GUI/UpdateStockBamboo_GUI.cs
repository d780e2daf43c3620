/*
 * A sub-component that applies one cutting action to a bamboo stock and outputs a new stock and a
 * reward. Each given Member is cut from the culm at its matching index. The inputs are validated
 * together and the stock is rebuilt into a separate Stock_Bamboo. The usable length of the chosen
 * culms is then measured, and each member is cut in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    public class UpdateStockBamboo_GUI : SubComponent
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
            unit.Icon = Properties.Resources.Plugin_Symbols_222_17;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Stock", "S", "Stock of building elements.");
            unit.RegisterInputParam(new Param_Pug(), "Member", "M", "Bamboo member.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of bamboo element from stock.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug gh_stock = null;
            List<GH_Pug> gh_members = new List<GH_Pug>();
            List<int> indices = new List<int>();
            // Rejects a missing or non-bamboo stock, any entry that is not a Member, member and
            // index lists of different lengths, and any index outside 0 to Culms.Count - 1.
            if (!DA.GetData(0, ref gh_stock) || !(gh_stock?.Value is Stock_Bamboo stock)
                || !DA.GetDataList(1, gh_members) || gh_members.Any(x => !(x?.Value is Member)) || !DA.GetDataList(2, indices)
                || gh_members.Count != indices.Count || indices.Any(i => i < 0 || i >= stock.Culms.Count))
            {
                msg = "Check the bamboo stock and give one valid culm index per member. ";
                return;
            }
            // Stock_Bamboo copies the culms, so the input stock stays as it was.
            Stock_Bamboo updated = new Stock_Bamboo(stock.Culms);
            // Measured before any cut, as the total length of every Available piece on each chosen
            // culm. Distinct counts a culm once even if several members use it.
            double available = indices.Distinct().Sum(i => updated.Culms[i].Available.Sum(x => x.Length));
            for (int i = 0; i < indices.Count; i++)
            {
                // A failed cut stops the loop and returns without outputs; the earlier cuts
                // touched only the updated stock, which is then dropped.
                if (!updated.Culms[indices[i]].Cut((Member)gh_members[i].Value))
                {
                    msg = $"Culm {indices[i]} has no place for member {i}. ";
                    return;
                }
            }
            DA.SetData(0, updated);
            // The reward is the total member length over the measured length; for example, members
            // of 2 and 3 on one culm with 10 available give 0.5.
            DA.SetData(1, gh_members.Sum(x => ((Member)x.Value).Length) / available);
        }
    }
}
