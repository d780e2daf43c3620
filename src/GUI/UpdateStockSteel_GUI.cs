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
    /// Steel unit of Update Stock; steel members are given as lengths rather than member objects.
    /// </summary>
    public class UpdateStockSteel_GUI : SubComponent
    {
        private readonly object Runtimemessage;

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
            // Lengths are a list, paired by position with the element indices below.
            unit.RegisterInputParam(new Param_Number(), "Length of members", "L", "Steel member.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of steel element from stock.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            // The reward for the chosen assignment is returned beside the updated stock.
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }
    }
}
