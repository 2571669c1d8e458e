// Stand-in for RhinoCommon's brep and mesh component lists: views of the lists a Brep or Mesh
// holds.
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList
    {
        readonly Brep b;

        internal BrepFaceList(Brep brep) { b = brep; }
        public int Count => b.F.Count;
        public BrepFace this[int index] => b.F[index];
        // A planar face's surface already spans just its loops, and a plane has no kinks: there is
        // nothing to shrink or split, which RhinoCommon reports as success.
        public bool ShrinkFaces() => true;
        public bool SplitKinkyFaces() => true;
        public IEnumerator<BrepFace> GetEnumerator() => b.F.GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        readonly Brep b;

        internal BrepEdgeList(Brep brep) { b = brep; }
        public int Count => b.E.Count;
        public BrepEdge this[int index] => b.E[index];
        public IEnumerator<BrepEdge> GetEnumerator() => b.E.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        readonly Brep b;

        internal BrepVertexList(Brep brep) { b = brep; }
        public BrepVertex this[int index] => b.Vx[index];
        public IEnumerator<BrepVertex> GetEnumerator() => b.Vx.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepLoopList
    {
        readonly List<BrepLoop> l;

        internal BrepLoopList(List<BrepLoop> loops) { l = loops; }
        public IEnumerator<BrepLoop> GetEnumerator() => l.GetEnumerator();
    }

    public class MeshVertexList
    {
        internal List<Point3d> P = new List<Point3d>();

        public int Count => P.Count;
        public Point3d Point3dAt(int index) => P[index];
        public void AddVertices(IEnumerable<Point3d> vertices) => P.AddRange(vertices);
    }

    public class MeshFaceList
    {
        internal List<MeshFace> F = new List<MeshFace>();

        public int Count => F.Count;
        public int AddFace(MeshFace face)
        {
            F.Add(face);
            return F.Count - 1;
        }
        public IEnumerator<MeshFace> GetEnumerator() => F.GetEnumerator();
    }
}
