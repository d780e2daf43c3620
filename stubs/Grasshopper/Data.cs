// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data): branches of goo, each under a
// path such as {0;1}.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(params int[] indices)
        {
            Indices = indices.ToArray();
        }

        public int[] Indices { get; }

        public override bool Equals(object obj)
        {
            return obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        }

        public override int GetHashCode()
        {
            return Indices.Aggregate(17, (hash, index) => hash * 31 + index);
        }

        public override string ToString()
        {
            return "{" + string.Join(";", Indices) + "}";
        }
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }

        IList get_Branch(GH_Path path);

        int PathCount { get; }

        int DataCount { get; }

        bool IsEmpty { get; }

        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>
    /// Branches keep the order in which their paths were first added.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        /// <summary>
        /// Grasshopper's GH_Structure keeps its branches sorted by path, but this stub does not, so
        /// its Paths can come in a different order: adding {1} and then {0} lists {1} first here.
        /// </summary>
        private readonly List<GH_Path> paths = new List<GH_Path>();
        private readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths => paths;

        public IList<List<T>> Branches => branches;

        public int PathCount => paths.Count;

        public int DataCount => branches.Sum(branch => branch.Count);

        public bool IsEmpty => DataCount == 0;

        /// <summary>
        /// Returns the branch at path, adding an empty one when there is none.
        /// </summary>
        public List<T> EnsurePath(GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index < 0)
            {
                paths.Add(path);
                branches.Add(new List<T>());
                index = paths.Count - 1;
            }
            return branches[index];
        }

        public List<T> get_Branch(GH_Path path)
        {
            int index = paths.IndexOf(path);
            return index < 0 ? null : branches[index];
        }

        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        /// <summary>
        /// Appending without a path adds to the last branch, or to {0} when there is none yet.
        /// </summary>
        private GH_Path LastPath => paths.Count == 0 ? new GH_Path(0) : paths[paths.Count - 1];

        public void Append(T data)
        {
            Append(data, LastPath);
        }

        public void Append(T data, GH_Path path)
        {
            EnsurePath(path).Add(data);
        }

        public void AppendRange(IEnumerable<T> data)
        {
            AppendRange(data, LastPath);
        }

        public void AppendRange(IEnumerable<T> data, GH_Path path)
        {
            EnsurePath(path).AddRange(data);
        }

        public void Clear()
        {
            paths.Clear();
            branches.Clear();
        }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls)
        {
            return branches.SelectMany(branch => branch).Where(item => !skipNulls || item != null).Cast<IGH_Goo>();
        }
    }
}
