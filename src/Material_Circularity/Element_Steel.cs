/*
 * Tracks one stock steel piece of a given cross section. Use consumes its remaining length,
 * IsCompatible tests it against a steel member, and Reset restores it. AvailableLength starts
 * equal to InitialLength, Use only ever reduces it, and the caller decides when to call Reset
 * between runs.
 */
using System;
using System.Linq;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class Element_Steel : IGrassPug
    {
        public string Material { get;set;}
        public string CroSec { get;set;}
        public double InitialLength { get; set;}
        public double AvailableLength { get;set;}
        /// <summary>
        /// Stays 0 unless the four-argument constructor is used.
        /// </summary>
        public double RelativeWeight { get; set; }
        public Element_Steel(string material, string crosec, double initial_length)
        {
            Material = material;
            CroSec = crosec;
            InitialLength = initial_length;
            AvailableLength = initial_length;
        }

        public Element_Steel(string material, string crosec, double initial_length, double weight):this( material, crosec, initial_length)
        {
            RelativeWeight = weight;
        }

        public override string ToString()
        {
            return $"SteelElement->Material:{Material};CroSec:{CroSec};AvailableLength:{AvailableLength}";
        }

        /// <summary>
        /// Only a strictly greater request fails, so an exact fit succeeds and leaves 0. For
        /// example, with 6 available, Use(2.5) leaves 3.5 and returns true, while Use(7) returns
        /// false and changes nothing.
        /// </summary>
        public bool Use(double required_length)
        {
            if(required_length > AvailableLength)
            {
                return false;
            }
            else
            {
                AvailableLength = AvailableLength - required_length;
                return true;
            }
        }
        public void Reset()
        {
            AvailableLength = InitialLength;
        }

        /// <summary>
        /// Needs the cross section to appear in the member's list and enough length left. It only
        /// checks and does not deduct anything.
        /// </summary>
        public bool IsCompatible(Member_Steel member)
        {
            if(member.CroSecs.Contains(CroSec) && AvailableLength >= member.Length)
            {
                return true;
            }
            else
            {
                return false;
            }
        }



    }
}
