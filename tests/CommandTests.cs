/*
 * Drives the plug-in's commands through Host, which loads the plug-in, runs each command signed
 * out with no account file, feeds queued dialog answers and returns the captured console output.
 * The local account server answers 403 on every run, because Host.State resets the reply to
 * Forbidden. The tests cover the toolbar shown on first load, sign-in, sign-out and the sign-in
 * gate on three commands.
 */
using System.IO;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Xunit;

namespace solvidex.Tests
{
    public class CommandTests
    {
        [Fact]
        public void FirstLoadShowsTheToolbarOnce()
        {
            string rui = Path.ChangeExtension(Host.PlugInPath, ".rui");
            // Clears HOME/.config so that the load below finds no files left there by earlier
            // runs.
            if (Directory.Exists(Path.Combine(Host.Home, ".config")))
                Directory.Delete(Path.Combine(Host.Home, ".config"), true);
            var open = RhinoApp.ToolbarFiles.FindByPath(rui);
            // Hidden first, so the assert below shows that the load itself made the group visible.
            if (open != null)
                open.GetGroup(0).Visible = false;

            Host.Load();
            var group = RhinoApp.ToolbarFiles.FindByPath(rui).GetGroup(0);
            Assert.True(group.Visible);

            // The user hides it; the next start reads the saved flag and leaves it hidden.
            group.Visible = false;
            // A second load must keep the saved flag set and leave the hidden group alone.
            Host.Load();
            Assert.True(global::solvidex.solvidex.Instance.Settings.GetBool("ToolbarShown", false));
            Assert.False(group.Visible);
        }

        [Fact]
        public void LoginIsRefusedByTheServer()
        {
            string shown = Host.Run("GarveVanLogin", out var result);
            Assert.Contains("The server rejected the sign-in request (HTTP 403)", shown);
            Assert.Equal(Result.Cancel, result);
        }

        [Fact]
        public void LogoutWhenSignedOut()
        {
            string shown = Host.Run("GarveVanLogout", out var result);
            Assert.Contains("You are not signed in.", shown);
            Assert.Equal(Result.Success, result);
        }

        // Signed out, each command asks to connect; cancelling or a refused sign-in cancels it.
        [Theory]
        [InlineData("Centerline")]
        [InlineData("WallAndSlab")]
        [InlineData("Terrain")]
        public void GateCancelsSignedOutCommands(string command)
        {
            // Host.Run fails unless the queued Cancel answer has been taken by the command.
            string shown = Host.Run(command, out var result, DialogResult.Cancel);
            Assert.Contains("Connect your TallaLio account now?", shown);
            Assert.Equal(Result.Cancel, result);

            // Ok goes on to sign in against the local server, which refuses with 403.
            shown = Host.Run(command, out result, DialogResult.Ok);
            Assert.Contains("HTTP 403", shown);
            Assert.Equal(Result.Cancel, result);
        }
    }
}
