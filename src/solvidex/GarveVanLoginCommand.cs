/*
 * Signs in through LaserFishAccount unless a session already exists. If one does, an info message
 * is shown and the command still returns Success. Otherwise the boolean from SignIn picks both the
 * console message and the command result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Geometry;
using static CyneDor.SharedMethods;

namespace solvidex
{
    public class GarveVanLoginCommand : Command
    {
        public GarveVanLoginCommand()
        {
            Instance = this;
        }
        // The only instance of the GarveVanLoginCommand command.
        public static GarveVanLoginCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "GarveVanLogin"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Check if already logged in
            if (LaserFishAccount.IsSignedIn())
            {
                Ui.Info("You are already signed in.", "GarveVan");
                return Result.Success;
            }

            // Call Login method
            bool loginSuccess = LaserFishAccount.SignIn();
            
            // Print Result And Message
            RhinoApp.WriteLine(loginSuccess ? "GarveVan: Signed in." : "GarveVan: Sign-in canceled.");
            // A false result from SignIn is reported as Cancel rather than Failure, which matches
            // the "canceled" message above.
            return loginSuccess ? Result.Success : Result.Cancel;
        }
    }
}
