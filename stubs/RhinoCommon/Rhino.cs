// Stand-in for RhinoCommon's Rhino namespace: the document, the application (command line, idle,
// UI thread, toolbar files, running a command by name) and per-plug-in settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.UI;

namespace Rhino
{
    public enum UnitSystem { Millimeters, Microinches, Mils, Inches, Feet, Miles, Yards }
    public class RhinoDoc
    {
        private RhinoDoc()
        {
            Layers = new LayerTable(this);
            Objects = new ObjectTable(this);
            Views = new ViewTable();
            // A new model holds one layer, as an empty template does.
            Layers.Add(new Layer { Name = "Default" });
        }

        public static RhinoDoc ActiveDoc { get; private set; }

        // Host side: makes a new, empty document the active one. No template is read here, so a
        // template name other than null or empty gives null.
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            if (!string.IsNullOrEmpty(modelTemplateFileName))
                return null;
            return ActiveDoc = new RhinoDoc();
        }

        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static event EventHandler Idle;

        // Host side: the host raises Idle whenever it waits for input.
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            var app = Eto.Forms.Application.Instance;
            if (app != null)
                app.Invoke(() => method.DynamicInvoke(args));
            else
                method.DynamicInvoke(args);
        }

        public static ToolbarFileCollection ToolbarFiles { get; } = new ToolbarFileCollection();

        // Runs a command by its English name (a leading '_' is allowed) on the active document.
        // Returns false when no such command exists; the command's result is in
        // Command.LastCommandResult.
        public static bool RunScript(string script, bool echo)
        {
            string name = (script ?? "").Trim().TrimStart('_');
            var command = Command.Find(name);
            if (command == null)
                return false;
            if (echo)
                WriteLine("Command: " + command.EnglishName);
            command.Run(RhinoDoc.ActiveDoc);
            return true;
        }
    }
    public class PersistentSettings
    {
        // Kept as "key=value" lines in a plain text file.
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly string _path;

        internal PersistentSettings(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    _values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }

        public bool GetBool(string key, bool defaultValue) =>
            _values.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;

        public void SetBool(string key, bool value) => _values[key] = value.ToString();

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}

// Named only by using directives in src/; a namespace exists in a compiled assembly only when it holds a type.
namespace Rhino.FileIO
{
    internal static class NamespacePlaceholder { }
}
