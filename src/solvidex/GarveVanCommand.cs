/*
 * Opens the wall-and-slab window if Gate.Pass() allows it, with Rhino's main window as its owner.
 * Show returns at once, so the command reports success when the window appears, not when it
 * closes.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace solvidex
{
    public class GarveVanCommand : Command
    {
        public GarveVanCommand()
        {
            Instance = this;
        }
        // The only instance of the GarveVanCommand command.
        public static GarveVanCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "WallAndSlab"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Gate.Pass())
                return Result.Cancel;

            var window = new WallAndSlabWindow();
            window.Owner = RhinoEtoApp.MainWindow;
            window.Show();

            return Result.Success;
        }
    }
}
