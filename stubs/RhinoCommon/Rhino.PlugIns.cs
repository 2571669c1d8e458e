// Stand-in for RhinoCommon's Rhino.PlugIns: a plug-in, its settings (a file under the user's home,
// so they last across starts) and the host's loading of it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        private PersistentSettings _settings;

        protected PlugIn() { }
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        // $HOME/.config/<assembly name>/settings.txt
        public PersistentSettings Settings => _settings ??= new PersistentSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config",
            Assembly.GetName().Name, "settings.txt"));

        public void SaveSettings() => Settings.Save();
        public Assembly Assembly => GetType().Assembly;

        // Host side: loads the plug-in assembly at path: creates its PlugIn and its commands, then
        // calls OnLoad. The commands become runnable only when OnLoad succeeds.
        public static bool LoadPlugIn(string path)
        {
            var types = System.Reflection.Assembly.LoadFrom(path).GetTypes().Where(t => !t.IsAbstract).ToList();
            var type = types.FirstOrDefault(t => t.IsSubclassOf(typeof(PlugIn)));
            if (type == null)
                return false;
            var plugIn = (PlugIn)Activator.CreateInstance(type);
            var commands = types.Where(t => t.IsSubclassOf(typeof(Command)))
                                .Select(t => (Command)Activator.CreateInstance(t)).ToList();
            string error = null;
            if (plugIn.OnLoad(ref error) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine(error ?? type.Name + " failed to load.");
                return false;
            }
            commands.ForEach(Command.Register);
            return true;
        }
    }
    public enum PlugInLoadTime { AtStartup, WhenNeeded }
    public enum LoadReturnCode { Success }
}
