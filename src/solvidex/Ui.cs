using System;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace solvidex
{
    // Thin wrappers around Rhino/Eto dialogs and desktop integration.
    internal static class Ui
    {
        private const string Title = "LaserFish";

        private static Window Parent
        {
            // If the main Rhino window cannot be obtained, dialogs open without a parent instead
            // of throwing.
            get { try { return RhinoEtoApp.MainWindow; } catch { return null; } }
        }

        public static void Info(string message, string title = Title) =>
            Show(message, title, MessageBoxButtons.OK, MessageBoxType.Information);

        public static void Warn(string message, string title = Title) =>
            Show(message, title, MessageBoxButtons.OK, MessageBoxType.Warning);

        /// <summary>
        /// Returns true only when OK is pressed; closing the dialog counts as cancel.
        /// </summary>
        public static bool OkCancel(string message, string title = Title) =>
            Show(message, title, MessageBoxButtons.OKCancel, MessageBoxType.Information) == DialogResult.Ok;

        private static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxType type) =>
            MessageBox.Show(Parent, message, title, buttons, type);

        // Open a URL/file in the default app (the user's browser), falling back to Eto's launcher.
        public static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute must be true on .NET 7 for a URL or document to open in its
                // default app instead of being run as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true,
                });
                return;
            }
            catch { } // fall through to the platform shell
            try
            {
                // If this also fails, the error is only written to the command line and nothing is
                // raised to the caller.
                Application.Instance.Open(url);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine($"{Title}: Could not open {url} - {e.Message}");
            }
        }

        // Put text on the OS clipboard via Eto.
        public static bool CopyText(string text)
        {
            try
            {
                // Returns false instead of throwing when the clipboard is unavailable.
                new Clipboard().Text = text;
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Platform-aware "click here and paste" hint for dialogs that open a page to paste into.
        public static string PasteKeys => Rhino.Runtime.HostUtils.RunningOnOSX ? "Cmd+V" : "Ctrl+V";
    }
}
