/*
 * Advances a CartPole environment by one action and outputs the same environment object along with
 * the new observation, reward and done flag. The environment is changed in place, so this
 * component's Env output and its upstream components refer to one object. Each solution of this
 * component moves the episode on by one step. Only actions 0 and 1 are accepted; any other value
 * stops the solution with a warning and no outputs.
 */
using Pug.Utilities;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Pug;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Parameters;
using Pug.UIWidgets;
using NumSharp;
using Pug.Environments;
using Pug.Properties;

namespace Pug.GUI
{
    public class CartPole_Step_GUI : GH_Component
    {


        public CartPole_Step_GUI()
          : base("Step", "Step Env",
              "Take a step in CartPole Environment",
              "Pug", "3. Environments")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Env", "E", "Environment object", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Action", "A", "Action integer", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Pug(), "Env", "E", "Environment object", GH_ParamAccess.item);
            pManager.AddNumberParameter("New state", "N", "New game state", GH_ParamAccess.list);
            pManager.AddNumberParameter("Reward", "R", "Game state reward", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Done", "D", "did the last aciton end the game?", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            GH_Pug env_goo = new GH_Pug();
            if(!DA.GetData(0, ref env_goo))
            {
                return;
            }

            if (env_goo is null || env_goo.Value is null)
            {
                return;
            }

            CartPoleEnv cp = (CartPoleEnv)env_goo.Value;

            var action = 0;
            if (!DA.GetData(1, ref action))
            {
                return;
            }

            // Example: an action of 2 or -1 lands here, and the environment is not stepped.
            if(action < 0 || action > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "action has to be between 0 and 1");
                return;
            }

       

            (var observation, var reward, var done, var info) = cp.Step(action);

            // Converts the observation array to doubles for the number list output; the info item
            // from Step is not passed on.
            List < double > listState = numSharpNDArray_to_list(observation);

            // Outputs cp itself rather than a copy, so it carries the state this step produced.
            DA.SetData(0, cp);
            DA.SetDataList(1, listState);
            DA.SetData(2, reward);
            DA.SetData(3, done);
        }



        protected override System.Drawing.Bitmap Icon => Resources.Plugin_Symbols_222_5;


        public override Guid ComponentGuid
        {
            get { return new Guid("2b1fe6bd-0a20-428b-9bbd-1003a12be8bf"); }
        }

        /// <summary>
        /// Walks the flattened elements 0 to size-1 and parses each one's string form with
        /// Helper.string_to_float. A 4-element observation becomes a 4-item list in the same order.
        /// </summary>
        private List<double> numSharpNDArray_to_list(NDArray numSharp_input)
        {
            List<double> list = new List<double>();
            for (int i = 0; i <= numSharp_input.size - 1; i++)
            {
                double val = Helper.string_to_float((numSharp_input[i]).ToString());
                list.Add(val);
            }
            return list;
        }


    }

}
