/*
 * Sub-component unit that gathers bamboo culm elements into a Stock_Bamboo and outputs it. The
 * switcher that hosts it selects it by the name Bamboo. The switcher calls registerEvaluationUnits
 * once to build the unit's single list input and single output, then calls SolveInstance on each
 * solution.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Pug.UIWidgets;
using Pug.Properties;
using Pug.Material_Circularity;
using Pug.Utilities;


namespace Pug.GUI
{
    public class CreateStockBamboo_GUI : SubComponent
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
            EvaluationUnit sub = new EvaluationUnit(name(), display_name(), "Create Stock.");

            sub.Icon = Resources.Plugin_Symbols_222_14;
            mngr.RegisterUnit(sub);
            Setup(sub);

        }

        public override void OnComponentLoaded()
        {

        }

        protected void Setup(EvaluationUnit unit)
        {

            unit.RegisterInputParam(new Param_Pug(), "Elements", "E", "Elements that make up the stock.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_Pug(), "Stock", "S", "Stock of building elements.");

        }


        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            List<GH_Pug> culms = new List<GH_Pug>();
            // Rejects the whole list if any item is null or wraps anything other than a Culm,
            // returning a warning message and no stock.
            if (!DA.GetDataList(0, culms) || culms.Any(x => !(x?.Value is Culm)))
            {
                msg = "Elements must be bamboo culms. ";
                return;
            }
            // The culms are unwrapped and passed on in input order.
            DA.SetData(0, new Stock_Bamboo(culms.Select(x => (Culm)x.Value).ToList()));
        }
    }
}
