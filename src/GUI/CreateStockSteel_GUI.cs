/*
 * Sub-component unit that builds a Stock_Steel from steel elements and outputs the stock together
 * with its sorted cross sections. The host switcher picks it by the name Steel and calls
 * SolveInstance. The unit reports any problem back to the switcher through msg and level rather
 * than raising runtime messages itself.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Pug.UIWidgets;
using Pug;
using Grasshopper.Kernel.Parameters;
using Pug.Properties;
using Pug.Material_Circularity;
using Pug.Utilities;

namespace Pug.GUI
{
    public class CreateStockSteel_GUI : SubComponent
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
            EvaluationUnit sub = new EvaluationUnit(name(), display_name(), "Create Stock.");

            sub.Icon = Resources.Plugin_Symbols_222_11;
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
            // Output 1 is filled only when the stock could sort its cross sections.
            unit.RegisterOutputParam(new Param_String(), "Cross Sections", "CS", "Sorted cross sections of elements stock according to relative weights.");
        }


        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            List<GH_Pug> elements = new List<GH_Pug>();
            // One null or non-steel item rejects the whole input.
            if (!DA.GetDataList(0, elements) || elements.Any(x => !(x?.Value is Element_Steel)))
            {
                msg = "Elements must be steel elements. ";
                return;
            }
            Stock_Steel stock = new Stock_Steel(elements.Select(x => (Element_Steel)x.Value).ToList());
            // The stock is set before the cross-section check, so it still reaches downstream
            // components when sorting fails.
            DA.SetData(0, stock);
            // Stock_Steel leaves CroSecs null when the sort can't be done; output 1 then stays
            // empty and the message explains why.
            if (stock.CroSecs == null)
            {
                msg = "A cross section has two different relative weights, so the cross sections can't be sorted. ";
                return;
            }
            DA.SetDataList(1, stock.CroSecs);
        }
    }
}
