using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Pug.Material_Circularity;
using Pug.UIWidgets;
using Pug.Utilities;

namespace Pug.GUI
{
    /// <summary>
    /// Bamboo unit of Update Stock; it takes members and stock element indices and returns the new
    /// stock and a reward.
    /// </summary>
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
            // Members and element indices are both lists, presumably paired by position.
            unit.RegisterInputParam(new Param_Pug(), "Member", "M", "Bamboo member.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of bamboo element from stock.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            // The reward output is intended as feedback for the tree search.
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }
    }
}
