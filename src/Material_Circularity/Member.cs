/*
 * Holds a structural member with positions in S and reports which culm a solution list assigns it
 * to.
 */
using System.Collections.Generic;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class Member : IGrassPug
    {
        public int ID { get;set;}
        public List<int> S0 { get;set;}

        public List<int> S1 { get; set;}

        public List<int> S { get; set;}

        public double Length { get; set; }

        public Member(int id, List<int> s, List<int> s0, List<int> s1)
        {
            ID = id;
            S = s;
            S1 = s1;
            S0 = s0;
            // S must hold at least one entry. Length is the last entry minus the first, so S = [2,
            // 5, 9] gives 7.
            Length = s[s.Count - 1] - s[0];
        }


        /// <summary>
        /// Returns the culm ID plus one for the first solution naming this member. So 0 means
        /// unassigned, and culm 0 is reported as 1.
        /// </summary>
        public int GetCulm(List<Solution> solutions)
        {
            foreach (Solution s in solutions)
            {
                if (ID == s.MemberID)
                {
                    return s.Culm.ID+1;
                }
            }
            return 0;
        }
    }


}
