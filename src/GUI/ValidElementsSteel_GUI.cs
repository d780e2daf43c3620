/*
 * A sub-component that assigns steel stock elements to the members of a structure by exhaustive
 * search. Each input line becomes a Member_Steel built from its index, its minimum cross-section
 * index and the line's length. GenerateSolutions and the recursive GetValidElements try every
 * assignment in which each member fits an element's remaining length and cross section, and record
 * each complete assignment with its weighted total. SolveInstance outputs the element indices and
 * the total of the lowest-weight assignment.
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
    public class ValidElementsSteel_GUI : SubComponent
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
            unit.Icon = Properties.Resources.Plugin_Symbols_222_10;
            mngr.RegisterUnit(unit);
            Setup(unit);
        }

        public override void OnComponentLoaded() { }

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Line(), "Lines", "L", "Member lines of the structure.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Integer(), "Min Cross Sections", "CS", "Minimum cross section index for each member.", GH_ParamAccess.list);
            unit.RegisterInputParam(new Param_Pug(), "Stock", "S", "Stock of available structural elements.");
            unit.RegisterOutputParam(new Param_Integer(), "Cross Sections", "CS", "Cross Sections from the material stock.");
            unit.RegisterOutputParam(new Param_Number(), "Weight", "W", "Minimum cross section index for each member.");
        }

        /// <summary>
        /// Returns one entry per complete assignment, keyed by the list of element indices in
        /// member order. With no members, it holds one empty list with a total of 0.
        /// </summary>
        public Dictionary<List<int>, double> GenerateSolutions(List<Member_Steel> members, Stock_Steel stock)
        {
            Dictionary<List<int>, double> solutions = new Dictionary<List<int>, double>();
            int member_index = 0;
            GetValidElements(member_index, members.Count, ref solutions, members, stock);

            return solutions;
        }

        void GetValidElements(int member_index, int members_count, ref Dictionary<List<int>, double> solutions, List<Member_Steel> members, Stock_Steel stock)
        {
            // If all members are compared, then we can close the recursive functions
            if (member_index == members_count)
            {
                List<int> combnation = new List<int>();
                double total_rw = 0;
                // All results are stored in solutions
                foreach (var member in members)
                {
                    combnation.Add(member.ElementID);
                    // The total adds each member's length times its element's relative weight; for
                    // example, 3 on an element weighted 2 plus 1.5 on one weighted 4 gives 12.
                    total_rw += member.Length * stock.Elements[member.ElementID].RelativeWeight;
                }

                // Keys are compared by reference, and each leaf makes a new list, so Add never
                // meets a duplicate key.
                solutions.Add(combnation, total_rw);

                return;
            }

            List<int> fitting_elements = new List<int>();
            // Else we look for combinations for current member
            for (int i = 0; i < stock.Elements.Count; i++)
            {
                // An element fits when the member's length is at most the element's remaining
                // length and the element's cross section sits at or after the member's minimum
                // index in stock.CroSecs.
                if (members[member_index].Length <= stock.Elements[i].AvailableLength
                    && members[member_index].CS <= stock.CroSecs.IndexOf(stock.Elements[i].CroSec))
                {
                    fitting_elements.Add(i);
                }
            }

            // Branches multiply: three members with four fitting elements each give up to 64
            // assignments. A member with no fitting element ends its branch with nothing recorded.
            foreach (var element_index in fitting_elements)
            {
                // Saved so the element's remaining length can be put back after the branch,
                // letting sibling branches see the stock as it was.
                double available_length = stock.Elements[element_index].AvailableLength;

                members[member_index].ElementID = element_index;
                // Lets deeper members see the length this member took, so two members share one
                // element only if both still fit.
                stock.Elements[element_index].Use(members[member_index].Length);

                // Here the amount of used length changes

                GetValidElements(member_index + 1, members_count, ref solutions, members, stock);
                stock.Elements[element_index].AvailableLength = available_length;
            }
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;
            List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
            List<int> min_crosecs = new List<int>();
            GH_Pug gh_stock = null;
            if (!DA.GetDataList(0, lines) || !DA.GetDataList(1, min_crosecs) || !DA.GetData(2, ref gh_stock)
                || !(gh_stock?.Value is Stock_Steel stock) || stock.CroSecs == null)
            {
                msg = "Check lines, minimum cross sections and a steel stock with sorted cross sections. ";
                return;
            }
            if (lines.Count != min_crosecs.Count)
            {
                msg = "Each line needs one minimum cross section. ";
                return;
            }
            List<Member_Steel> members = lines.Select((line, i) => new Member_Steel(i, min_crosecs[i], line.Length)).ToList();
            Dictionary<List<int>, double> solutions = GenerateSolutions(members, stock);
            if (solutions.Count == 0)
            {
                msg = "No assignment of stock elements fits these members. ";
                return;
            }
            // OrderBy keeps the enumeration order for equal totals, so a tie goes to whichever
            // assignment the dictionary yields first.
            KeyValuePair<List<int>, double> best = solutions.OrderBy(x => x.Value).First();
            DA.SetDataList(0, best.Key);
            DA.SetData(1, best.Value);
        }
    }
}
