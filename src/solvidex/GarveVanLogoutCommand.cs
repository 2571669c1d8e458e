/*
 * Signs the current user out through LaserFishAccount, then writes a console line and shows a
 * confirmation message. If no one is signed in, it only shows an info message.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Geometry;
using static CyneDor.SharedMethods;

namespace solvidex
{
    public class GarveVanLogoutCommand : Command
    {
        public GarveVanLogoutCommand()
        {
            Instance = this;
        }
        // The only instance of the GarveVanLogoutCommand command.
        public static GarveVanLogoutCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "GarveVanLogout"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Check if not already logged in
            if (!LaserFishAccount.IsSignedIn())
            {
                Ui.Info("You are not signed in.", "GarveVan");
                // Being already signed out still returns Success, so the command gives the same
                // result either way.
                return Result.Success;
            }

            // Sign Out
            LaserFishAccount.SignOut();
            RhinoApp.WriteLine("GarveVan: This device has been disconnected.");
            Ui.Info("You have been signed out.", "GarveVan");
            
            return Result.Success;
        }
    }
}
