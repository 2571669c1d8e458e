// Stand-in for RhinoCommon's Rhino.Commands: commands registered by a loaded plug-in and run by
// their English name (RhinoApp.RunScript).
using System;
using System.Collections.Generic;

namespace Rhino.Commands
{
    public abstract class Command
    {
        private static readonly Dictionary<string, Command> Registered =
            new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        protected Command() { }
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        // The result of the command that ran last.
        public static Result LastCommandResult { get; private set; }

        internal static void Register(Command command) => Registered[command.EnglishName] = command;

        internal static Command Find(string englishName) =>
            Registered.TryGetValue(englishName, out var command) ? command : null;

        internal void Run(RhinoDoc doc) => LastCommandResult = RunCommand(doc, default);
    }
    public enum Result { Success, Cancel, Nothing }
    public enum RunMode {  }
}
