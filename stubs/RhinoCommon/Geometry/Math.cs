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

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin { get; set; }
        public static Point3d Unset { get; set; }
        public bool IsValid { get; set; }
        public double DistanceTo(Point3d other) => throw null;
        public double DistanceToSquared(Point3d other) => throw null;
        public void Transform(Transform xform) => throw null;
        public bool EpsilonEquals(Point3d other, double epsilon) => throw null;
        public static Point3d operator +(Point3d point, Vector3d vector) => throw null;
        public static Point3d operator +(Point3d point, Point3d point2) => throw null;
        public static Point3d operator -(Point3d point, Vector3d vector) => throw null;
        public static Vector3d operator -(Point3d point1, Point3d point2) => throw null;
        public static Point3d operator /(Point3d point, double t) => throw null;
        public static bool operator ==(Point3d a, Point3d b) => throw null;
        public static bool operator !=(Point3d a, Point3d b) => throw null;
    }
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length { get; set; }
        public bool IsValid { get; set; }
        public bool Unitize() => throw null;
        public bool Reverse() => throw null;
        public int IsParallelTo(Vector3d other, double angleTolerance) => throw null;
        public static Vector3d XAxis { get; set; }
        public static Vector3d YAxis { get; set; }
        public static Vector3d ZAxis { get; set; }
        public static Vector3d Zero { get; set; }
        public static Vector3d Unset { get; set; }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => throw null;
        public static double Multiply(Vector3d vector1, Vector3d vector2) => throw null;
        public static double VectorAngle(Vector3d a, Vector3d b) => throw null;
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane) => throw null;
        public static Vector3d operator *(Vector3d vector, double t) => throw null;
        public static double operator *(Vector3d vector1, Vector3d vector2) => throw null;
        public static Vector3d operator /(Vector3d vector, double t) => throw null;
        public static Vector3d operator -(Vector3d vector) => throw null;
    }
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal) { }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) { }
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d Normal { get; set; }
        public static Plane WorldXY { get; set; }
        public static Plane Unset { get; set; }
        public bool Transform(Transform xform) => throw null;
    }
    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public Point3d Center { get; set; }
        public Vector3d Diagonal { get; set; }
        public bool IsValid { get; set; }
        public double Volume { get; set; }
        public static BoundingBox Empty { get; set; }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) => throw null;
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b) => throw null;
        public void Union(BoundingBox other) => throw null;
        public bool Contains(Point3d point) => throw null;
        public void Inflate(double amount) => throw null;
        public bool Transform(Transform xform) => throw null;
    }
    public struct Transform
    {
        public static Transform Translation(Vector3d motion) => throw null;
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => throw null;
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter) => throw null;
        public static Transform Scale(Point3d anchor, double scaleFactor) => throw null;
        public static Transform operator *(Transform a, Transform b) => throw null;
    }
    public struct Interval
    {
        public Interval(double t0, double t1) { }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Mid { get; set; }
        public double Length { get; set; }
        public double ParameterAt(double normalizedParameter) => throw null;
    }
    public struct Line
    {
        public Line(Point3d from, Point3d to) { }
        public Line(Point3d start, Vector3d span) { }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length { get; set; }
        public Vector3d Direction { get; set; }
        public Point3d PointAt(double t) => throw null;
        public double ClosestParameter(Point3d testPoint) => throw null;
        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment) => throw null;
        public NurbsCurve ToNurbsCurve() => throw null;
        public bool Equals(Line other) => throw null;
    }
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height) { }
        public NurbsCurve ToNurbsCurve() => throw null;
    }
    public struct ComponentIndex
    {
    }
}

namespace Rhino
{
    public static class RhinoMath
    {
        public const int UnsetIntIndex = -2147483647;
        public const double HalfPI = 1.5707963267948966;
        public const double PI = 3.141592653589793;
        public static double ToRadians(double degrees) => throw null;
        public static double ToDegrees(double radians) => throw null;
        public static double UnitScale(UnitSystem from, UnitSystem to) => throw null;
    }
}
