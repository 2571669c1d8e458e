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

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        protected PlugIn() { }
        public virtual PlugInLoadTime LoadTime => throw null;
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => throw null;
        public PersistentSettings Settings { get; set; }
        public void SaveSettings() => throw null;
        public Assembly Assembly { get; set; }
    }
    public enum PlugInLoadTime { AtStartup }
    public enum LoadReturnCode { Success }
}
