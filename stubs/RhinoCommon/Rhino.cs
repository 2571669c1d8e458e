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

namespace Rhino
{
    public enum UnitSystem { Millimeters, Microinches, Mils, Inches, Feet, Miles, Yards }
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }
        public LayerTable Layers { get; set; }
        public ObjectTable Objects { get; set; }
        public ViewTable Views { get; set; }
        public UnitSystem ModelUnitSystem { get; set; }
        public double ModelAbsoluteTolerance { get; set; }
    }
    public static class RhinoApp
    {
        public static void WriteLine(string message) => throw null;
        public static event EventHandler Idle;
        public static void InvokeOnUiThread(Delegate method, params object[] args) => throw null;
        public static ToolbarFileCollection ToolbarFiles { get; set; }
    }
    public class PersistentSettings
    {
        public bool GetBool(string key, bool defaultValue) => throw null;
        public void SetBool(string key, bool value) => throw null;
    }
}

// Named only by using directives in src/; a namespace exists in a compiled assembly only when it holds a type.
namespace Rhino.FileIO
{
    internal static class NamespacePlaceholder { }
}
