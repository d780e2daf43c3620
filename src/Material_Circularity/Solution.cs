/*
 * Records that a member, given by ID, is placed on a given culm, together with an integer T0.
 */
namespace Pug.Material_Circularity
{
   public class Solution
    {

        public Culm Culm { get; set; }

        public int MemberID { get; set; }
        public int T0 { get; set; }

        public Solution(Culm culm, int member_id, int t0)
        {
            this.Culm = culm;
            MemberID = member_id;
            T0 = t0;
        }
    }
}
