// Stand-in for RhinoCommon's Rhino.UI: the main window and the open toolbar (.rui) files. Toolbar
// state is kept in memory for the life of the process; the files are only read.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Eto.Forms;

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        // Set by the host; null when it has no main window.
        public static Window MainWindow { get; set; }
    }
    public class ToolbarFileCollection
    {
        private readonly List<ToolbarFile> _open = new List<ToolbarFile>();

        internal ToolbarFileCollection() { }

        public ToolbarFile FindByPath(string path) =>
            _open.FirstOrDefault(f => f.Path == System.IO.Path.GetFullPath(path));

        // Reads the file's toolbar groups and whether each is shown; null when it can't be read.
        public ToolbarFile Open(string path)
        {
            var found = FindByPath(path);
            if (found != null)
                return found;
            try
            {
                var groups = XDocument.Load(path).Descendants("tool_bar_group")
                    .Select(g => new ToolbarGroup
                    {
                        Visible = (bool?)g.Element("dock_bar_info")?.Attribute("visible") ?? false
                    })
                    .ToList();
                var file = new ToolbarFile(System.IO.Path.GetFullPath(path), groups);
                _open.Add(file);
                return file;
            }
            catch
            {
                return null;
            }
        }
    }
    public class ToolbarFile
    {
        private readonly List<ToolbarGroup> _groups;

        internal ToolbarFile(string path, List<ToolbarGroup> groups)
        {
            Path = path;
            _groups = groups;
        }

        internal string Path { get; }
        public int GroupCount => _groups.Count;
        public ToolbarGroup GetGroup(int index) => index >= 0 && index < _groups.Count ? _groups[index] : null;
    }
    public class ToolbarGroup
    {
        internal ToolbarGroup() { }
        public bool Visible { get; set; }
    }
}
