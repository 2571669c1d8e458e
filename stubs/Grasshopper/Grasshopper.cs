// Stand-in for Grasshopper's DataTree<T>: lists of items kept under paths in sorted path order.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    public class DataTree<T>
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public DataTree() { }

        // Appends to the last branch, or to a new branch {0} when the tree is empty.
        public void Add(T data)
        {
            if (BranchCount == 0)
                Add(data, new GH_Path(0));
            else
                _branches.Values[BranchCount - 1].Add(data);
        }

        public void Add(T data, GH_Path path) => Ensure(path).Add(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => Ensure(path).AddRange(data);
        public List<T> AllData() => _branches.Values.SelectMany(b => b).ToList();

        // The i-th branch in path order.
        public List<T> Branch(int index) => _branches.Values[index];

        // The live list at the path, or null when the tree has no such path.
        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        public List<List<T>> Branches => _branches.Values.ToList();
        public int BranchCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public IList<GH_Path> Paths => _branches.Keys;
        public GH_Path Path(int index) => _branches.Keys[index];
        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        // Appends the other tree's items under the same paths; a null tree adds nothing.
        public void MergeTree(DataTree<T> other)
        {
            if (other == null)
                return;
            for (int i = 0; i < other.BranchCount; i++)
                AddRange(other.Branch(i), other.Path(i));
        }

        private List<T> Ensure(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var b))
                _branches.Add(new GH_Path(path), b = new List<T>());
            return b;
        }
    }
}
