using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    public class DataTree<T>
    {
        public DataTree() { }
        public void Add(T data) => throw null;
        public void Add(T data, GH_Path path) => throw null;
        public void AddRange(IEnumerable<T> data, GH_Path path) => throw null;
        public List<T> AllData() => throw null;
        public List<T> Branch(int index) => throw null;
        public List<T> Branch(GH_Path path) => throw null;
        public List<List<T>> Branches { get; set; }
        public int BranchCount { get; set; }
        public int DataCount { get; set; }
        public IList<GH_Path> Paths { get; set; }
        public GH_Path Path(int index) => throw null;
        public bool PathExists(GH_Path path) => throw null;
        public void MergeTree(DataTree<T> other) => throw null;
    }
}
