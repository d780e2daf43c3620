using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug.Agents;
using Rhino.Geometry;
using Pug.Utilities;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using Pug.UIWidgets;


using NumSharp;
using System.Drawing;
using Pug;
using Pug.Properties;

namespace Pug.GUI
{
    public class PredictDataClassification_GUI : SubComponent
    {
        public override string name()
        {
            return "Classification";
        }
        public override string display_name()
        {
            return "Classification";
        }
        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            // Registers one unit named by name(), so the switcher in PredictData_GUI can find it
            // by that string.
            EvaluationUnit unit = new EvaluationUnit(name(), display_name(), "Classification.");


            unit.Icon = Resources.Ohne_Titel_10_4;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded()
        {

        }

        protected void Setup(EvaluationUnit unit)
        {

            // Input order fixes the indices: Agent is 0, X is 1, and Path is 2 because it is
            // registered after the outputs.
            unit.RegisterInputParam(new Param_Pug(), "Agent", "Agent", "Agent with trained Neural Network.", GH_ParamAccess.item);
            unit.RegisterInputParam(new Param_Pug(), "X", "X", "Input data tensor.", GH_ParamAccess.item);


            unit.RegisterOutputParam(new Param_String(), "YPred", "YPred", "Predicted data.");
            unit.RegisterOutputParam(new Param_Number(), "Probability", "Prob", "Probability for each possible label to be the right one.");

            unit.RegisterInputParam(new Param_FilePath(), "Path", "Path", "File Path to load neural network weights", GH_ParamAccess.item);

            // Only Path is optional; a prediction still needs both an agent and an input tensor.
            unit.Inputs[2].Parameter.Optional = true;

            GH_ExtendableMenu menu4 = new GH_ExtendableMenu(0, "Extendable Menu");
            menu4.Name = "Load";
            menu4.Collapse();
            unit.AddMenu(menu4);
            // Index 2 must stay the Path input, or the Load menu would hold the wrong plug.
            foreach (int i in new int[] { 2 })
            {
                menu4.RegisterInputPlug(unit.Inputs[i]);
            }


        }


    }
}
