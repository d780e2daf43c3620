using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    /// <summary>
    /// A bamboo culm: diameters and wall thicknesses at the base (0) and tip (1), the positions of
    /// its nodes along it, and the intervals still free to cut members from.
    /// </summary>
    public class Culm : IGrassPug
    {
        public int ID { get; set; }
        public double D0 { get; set; }
        public double D1 { get; set; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public List<int> Nodes { get; set; }
        public double Length { get; set; }
        public List<Interval> Available { get; set; }

        /// <summary>
        /// Length is the last node minus the first; at first the whole of it is available.
        /// </summary>
        public Culm(double d0, double d1, double t0, double t1, List<int> nodes)
        {
            D0 = d0;
            D1 = d1;
            T0 = t0;
            T1 = t1;
            Nodes = nodes;
            Length = nodes[nodes.Count - 1] - nodes[0];
            Available = new List<Interval>() { new Interval(nodes[0], nodes[nodes.Count - 1]) };
        }

        /// <summary>
        /// Copy with its own Available list.
        /// </summary>
        public Culm(Culm other) : this(other.D0, other.D1, other.T0, other.T1, other.Nodes)
        {
            ID = other.ID;
            Available = new List<Interval>(other.Available);
        }

        public override string ToString()
        {
            return $"BambooCulm->Length:{Length};Available:{string.Join(";", Available.Select(x => $"{x.T0}-{x.T1}"))}";
        }

        /// <summary>
        /// Every whole-number start t where the member fits inside one available interval and each
        /// joint i, placed at t + S[i] - S[0], has a node between S0[i] and S1[i] beyond it; the
        /// value is the culm's diameter at t, the larger the better.
        /// </summary>
        public List<KeyValuePair<int, double>> Check(Member member)
        {
            List<KeyValuePair<int, double>> positions = new List<KeyValuePair<int, double>>();
            foreach (Interval free in Available)
            {
                for (int t = (int)System.Math.Ceiling(free.Min); t + member.Length <= free.Max; t++)
                {
                    bool joints_on_nodes = true;
                    for (int i = 0; i < member.S.Count && joints_on_nodes; i++)
                    {
                        int joint = t + member.S[i] - member.S[0];
                        joints_on_nodes = Nodes.Any(node => node - joint >= member.S0[i] && node - joint <= member.S1[i]);
                    }
                    if (joints_on_nodes)
                    {
                        positions.Add(new KeyValuePair<int, double>(t, D0 + (D1 - D0) * (t - Nodes[0]) / Length));
                    }
                }
            }
            return positions;
        }

        /// <summary>
        /// Cuts the member at Check's best position (the first of equal values), so that piece
        /// leaves Available; false, with nothing cut, when there is no place.
        /// </summary>
        public bool Cut(Member member)
        {
            List<KeyValuePair<int, double>> positions = Check(member);
            if (positions.Count == 0)
            {
                return false;
            }
            int t = positions.First(x => x.Value == positions.Max(y => y.Value)).Key;
            Interval free = Available.First(x => x.Min <= t && t + member.Length <= x.Max);
            int index = Available.IndexOf(free);
            Available.RemoveAt(index);
            Available.InsertRange(index, new List<Interval>() { new Interval(free.Min, t), new Interval(t + member.Length, free.Max) }.Where(x => x.Length > 0));
            return true;
        }
    }
}
