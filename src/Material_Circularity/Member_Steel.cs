/*
 * Describes a steel member by its length and either a list of accepted cross-section names or one
 * section index in CS. Its ToString lists the names.
 */
using System.Collections.Generic;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class Member_Steel : IGrassPug
    {
        public List<string> CroSecs { get; set; }

        public double Length { get; set; }

        public int ID { get; set; }
        public int CS { get; set; }

        public int ElementID { get; set; }

        /// <summary>
        /// Leaves ID, CS and ElementID at 0.
        /// </summary>
        public Member_Steel(List<string> crosecs, double length)
        {
            CroSecs = crosecs;
            Length = length;
        }

        /// <summary>
        /// This constructor gives the minimum section index as CS and leaves CroSecs empty.
        /// </summary>
        public Member_Steel(int id, int crosec, double length)
        {
            CroSecs = new List<string>();
            ID = id;
            CS = crosec;
            Length = length;
        }

        public override string ToString()
        {
            return $"SteelMember->CroSec:{crosecs_to_list()};Length:{Length}";
        }

        /// <summary>
        /// Joins the names with ';' between them, so ["A", "B"] gives "A;B" and an empty list gives
        /// an empty string, which the ToString header then shows after "CroSec:".
        /// </summary>
        private string crosecs_to_list()
        {
            string Aux = "";
            for(int i = 0; i < CroSecs.Count; i++)
            {
                if (i != 0)
                {
                    Aux = Aux + ";";
                }
                Aux = Aux + CroSecs[i];
            }
            return Aux;
        }
    }
}
