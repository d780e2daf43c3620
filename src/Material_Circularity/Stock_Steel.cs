/*
 * Holds a stock of steel elements and derives their distinct cross sections, ordered by relative
 * weight. Reset restores every element's full length. Elements is the same list object the caller
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class Stock_Steel : IGrassPug
    {
        public List<Element_Steel> Elements { get; set; }

        public List<string> CroSecs { get; set; }
        public Stock_Steel(List<Element_Steel> elements)
        {
            Elements = elements;
            CroSecs = new List<string>();
            // Maps each cross section to the first weight seen for it. A later element with the
            // same section but a different weight makes CroSecs null and ends the scan.
            Dictionary<string, double> aux = new Dictionary<string, double>();

            foreach(Element_Steel Es in elements)
            {
                if (!aux.ContainsKey(Es.CroSec))
                {
                    aux.Add(Es.CroSec, Es.RelativeWeight);
                }
                else
                {
                    if(aux[Es.CroSec] != Es.RelativeWeight)
                    {
                        CroSecs = null;
                        break;
                    }
                }
            }
            if(CroSecs != null)
            {
                // Orders lightest first. For example, A at 2, B at 1 and A at 2 give [B, A], and
                // sections with equal weights keep their first-seen order.
                CroSecs = aux.OrderBy(entry => entry.Value).Select(entry => entry.Key).ToList();
            }
        }

        public override string ToString()
        {
            return $"Stock->Material:Steel;Elements:{Elements.Count}";
        }


        public void Reset()
        {
            foreach(Element_Steel es in Elements)
            {
                es.Reset();
            }
        }

    }



}
