/*
 * Wraps a stock of bamboo culms in a fresh list.
 */
using System.Collections.Generic;
using System.Linq;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class Stock_Bamboo : IGrassPug
    {
        public List<Culm> Culms { get; set; }
        public Stock_Bamboo(List<Culm> elements)
        {
            // Passes each given culm to the Culm constructor that takes a Culm, so the stored list
            // is a separate list from the caller's.
            Culms = elements.Select(x => new Culm(x)).ToList();
        }

        public override string ToString()
        {
            return $"Stock->Material:Bamboo;Elements:{Culms.Count}";
        }
    }

}
