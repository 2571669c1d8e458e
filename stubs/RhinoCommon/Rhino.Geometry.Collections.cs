using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Eto.Forms;
using Color = System.Drawing.Color;

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList
    {
        public int Count { get; set; }
        public BrepFace this[int index] => throw null;
        public bool ShrinkFaces() => throw null;
        public bool SplitKinkyFaces() => throw null;
        public IEnumerator<BrepFace> GetEnumerator() => throw null;
    }
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        public int Count { get; set; }
        public BrepEdge this[int index] => throw null;
        public IEnumerator<BrepEdge> GetEnumerator() => throw null;
        IEnumerator IEnumerable.GetEnumerator() => throw null;
    }
    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        public BrepVertex this[int index] => throw null;
        public IEnumerator<BrepVertex> GetEnumerator() => throw null;
        IEnumerator IEnumerable.GetEnumerator() => throw null;
    }
    public class BrepLoopList
    {
        public IEnumerator<BrepLoop> GetEnumerator() => throw null;
    }
    public class MeshVertexList
    {
        public int Count { get; set; }
        public Point3d Point3dAt(int index) => throw null;
        public void AddVertices(IEnumerable<Point3d> vertices) => throw null;
    }
    public class MeshFaceList
    {
        public int Count { get; set; }
        public int AddFace(MeshFace face) => throw null;
        public IEnumerator<MeshFace> GetEnumerator() => throw null;
    }
}
