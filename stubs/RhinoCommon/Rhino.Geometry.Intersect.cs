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

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => throw null;
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments) => throw null;
    }
    public class CurveIntersections
    {
        public int Count { get; set; }
        public IEnumerator<IntersectionEvent> GetEnumerator() => throw null;
    }
    public class IntersectionEvent
    {
        public bool IsPoint { get; set; }
        public bool IsOverlap { get; set; }
        public Point3d PointA { get; set; }
        public double ParameterA { get; set; }
        public double ParameterB { get; set; }
        public Interval OverlapA { get; set; }
    }
}
