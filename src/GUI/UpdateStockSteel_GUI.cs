/*
 * A sub-component that applies a list of member lengths to a steel stock, one element index per
 * length, and outputs the updated stock and a reward. After validating the inputs, it builds a
 * separate Stock_Steel of copied elements and sums the available length of the distinct chosen
 * elements. It then calls Use for each length in order and outputs the ratio of used length to
 * available length.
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
    public class UpdateStockSteel_GUI : SubComponent
    {
        public override string name()
        {
            return "Steel";
        }

        public override string display_name()
        {
            return "Steel";
        }

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Valid Elements.");
            unit.Icon = Properties.Resources.Plugin_Symbols_222_18;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Pug(), "Stock", "S", "Stock of building elements.");
            unit.RegisterInputParam(new Param_Number(), "Length of members", "L", "Steel member.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of steel element from stock.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            GH_Pug gh_stock = null;
            List<double> lengths = new List<double>();
            List<int> indices = new List<int>();
            // Rejects a missing or non-steel stock, missing lists, lists of different lengths and
            // any index outside the stock's element range.
            if (!DA.GetData(0, ref gh_stock) || !(gh_stock?.Value is Stock_Steel stock)
                || !DA.GetDataList(1, lengths) || !DA.GetDataList(2, indices)
                || lengths.Count != indices.Count || indices.Any(i => i < 0 || i >= stock.Elements.Count))
            {
                msg = "Check the steel stock and give one valid element index per member length. ";
                return;
            }
            // New elements with the same values, so the input stock stays as it was.
            Stock_Steel updated = new Stock_Steel(stock.Elements.Select(e => new Element_Steel(e.Material, e.CroSec, e.InitialLength, e.RelativeWeight) { AvailableLength = e.AvailableLength }).ToList());
            // Taken before any Use call. Distinct means an element chosen by several members adds
            // its length only once.
            double available = indices.Distinct().Sum(i => updated.Elements[i].AvailableLength);
            for (int i = 0; i < lengths.Count; i++)
            {
                // A false return ends the solve with a warning and no output. The input stock is
                // unchanged, because only the copy was used.
                if (!updated.Elements[indices[i]].Use(lengths[i]))
                {
                    msg = $"Element {indices[i]} is too short for member {i}. ";
                    return;
                }
            }
            DA.SetData(0, updated);
            // For example, lengths 2 and 3 both placed on element 0, with 6 available, give 5 / 6,
            // about 0.83.
            DA.SetData(1, lengths.Sum() / available);
        }
    }
}
