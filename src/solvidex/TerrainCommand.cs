/*
 * Opens the terrain window if Gate.Pass() allows it, with Rhino's main window as its owner. The
 * command returns Success right after Show and does not wait for the window to close.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace solvidex
{
    public class TerrainCommand : Command
    {
        public TerrainCommand()
        {
            Instance = this;
        }
        // The only instance of the TerrainCommand command.
        public static TerrainCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "Terrain"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Gate.Pass())
                return Result.Cancel;

            var window = new TerrainWindow();

            window.Owner = RhinoEtoApp.MainWindow;
            window.Show();

            return Result.Success;
        }
    }
}
