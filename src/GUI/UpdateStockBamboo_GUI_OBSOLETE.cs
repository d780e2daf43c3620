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
    /// <summary>
    /// Sub-unit that exposes only the Bamboo inputs and outputs: stock, member, element index,
    /// updated stock and reward.
    /// </summary>
    public class UpdateStockBamboo_GUI_OBSOLETE : SubComponent
    {
        /// <summary>
        /// This string must match the evaluation unit name, because the switcher matches units to
        /// sub-components by name.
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
            // The unit is named after name(), so UpdateStock can route solves back to this
            // sub-component.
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
            // N is an index into the stock's element list.
            unit.RegisterInputParam(new Param_Integer(), "Element index", "N", "Index of bamboo element from stock.", GH_ParamAccess.item);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Updated stock.");
            unit.RegisterOutputParam(new Param_Number(), "Reward", "R", "Reward for that particular action.");
        }
    }
}
