// Stand-in for RhinoCommon's meshes (vertices and triangle or quad faces; edges are found
// between vertices at the same position, as RhinoCommon's topology vertices are) and its text
// annotations (a text's box is TextHeight high and 0.6 TextHeight wide per character).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    // A face's corners; a triangle has D == C.
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }
        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }
    }

    public class Mesh : GeometryBase
    {
        public Mesh() { }
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();

        // Topology vertices (one per position) and each face's edges between them, in face order.
        List<(int a, int b)> FaceEdges(out List<Point3d> pts)
        {
            var at = new Dictionary<Point3d, int>();
            var t = new List<int>();
            pts = new List<Point3d>();
            foreach (Point3d p in Vertices.P)
            {
                if (!at.TryGetValue(p, out int i))
                {
                    at[p] = i = pts.Count;
                    pts.Add(p);
                }
                t.Add(i);
            }
            var res = new List<(int, int)>();
            foreach (MeshFace f in Faces.F)
            {
                var c = (f.C == f.D ? new[] { f.A, f.B, f.C } : new[] { f.A, f.B, f.C, f.D }).Select(i => t[i]).ToList();
                res.AddRange(c.Select((v, i) => (v, c[(i + 1) % c.Count])).Where(e => e.Item1 != e.Item2));
            }
            return res;
        }

        static (int, int) Key((int a, int b) e) => (Math.Min(e.a, e.b), Math.Max(e.a, e.b));

        public bool IsClosed => Faces.Count > 0 && FaceEdges(out _).GroupBy(Key).All(x => x.Count() == 2);

        // Drops the vertices no face uses.
        public bool Compact()
        {
            var used = Faces.F.SelectMany(f => new[] { f.A, f.B, f.C, f.D }).Distinct().OrderBy(i => i).ToList();
            var map = used.Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);
            Vertices.P = used.Select(i => Vertices.P[i]).ToList();
            Faces.F = Faces.F.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            return true;
        }

        // Naked edges chained into polylines (a closed one repeats its start); null when none.
        public Polyline[] GetNakedEdges()
        {
            var e = FaceEdges(out var pts);
            var n = e.GroupBy(Key).ToDictionary(x => x.Key, x => x.Count());
            var open = e.Where(x => n[Key(x)] == 1).ToList();
            if (open.Count == 0)
            {
                return null;
            }
            var left = new HashSet<(int a, int b)>(open);
            var from = open.ToLookup(x => x.a);
            var to = open.ToLookup(x => x.b);
            var res = new List<Polyline>();
            foreach (var e0 in open.Where(left.Remove))
            {
                var chain = new List<int> { e0.a, e0.b };
                while (chain[0] != chain[chain.Count - 1] && from[chain[chain.Count - 1]].FirstOrDefault(left.Contains) is var x && left.Remove(x))
                {
                    chain.Add(x.b);
                }
                while (chain[0] != chain[chain.Count - 1] && to[chain[0]].FirstOrDefault(left.Contains) is var m && left.Remove(m))
                {
                    chain.Insert(0, m.a);
                }
                res.Add(new Polyline(chain.Select(i => pts[i])));
            }
            return res.ToArray();
        }

        /// <summary>
        /// The accurate argument is ignored here, so the box always tightly fits the vertex
        /// positions; RhinoCommon may return a looser box when accurate is false.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.P);
        public override bool Transform(Transform xform)
        {
            Vertices.P = Vertices.P.Select(xform.Apply).ToList();
            return true;
        }
        public override GeometryBase Duplicate()
        {
            var m = new Mesh();
            m.Vertices.P.AddRange(Vertices.P);
            m.Faces.F.AddRange(Faces.F);
            return m;
        }
    }

    public abstract class AnnotationBase : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";
        public double TextHeight { get; set; } = 1.0;
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            double w = 0.6 * TextHeight * (PlainText ?? "").Length, h = TextHeight;
            return new BoundingBox(new[] { Plane.At(0, 0), Plane.At(w, 0), Plane.At(0, h), Plane.At(w, h) });
        }
        // Moves the plane; the height scales with the transform.
        public override bool Transform(Transform xform)
        {
            Plane p = Plane;
            TextHeight *= Planar.Scale(xform, p);
            p.Transform(xform);
            Plane = p;
            return true;
        }
        public override GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }

    public class TextEntity : AnnotationBase
    {
        public TextEntity() { }
    }

    /// <summary>
    /// This stub's TextDot is empty, unlike RhinoCommon's, which has members such as its Point and
    /// Text.
    /// </summary>
    public class TextDot : GeometryBase
    {
    }
}
