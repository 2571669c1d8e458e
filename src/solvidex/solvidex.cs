using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

namespace solvidex
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class solvidex : PlugIn
    {
        private const string ToolbarShownKey = "ToolbarShown";

        public solvidex()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the solvidex plug-in.</summary>
        public static solvidex Instance { get; private set; }

        public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

        /// <summary>
        /// Loads at startup so the toolbar check and account warm-up run before any command.
        /// </summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            ShowToolbarOnce();

            CyneDor.SharedMethods.LaserFishAccount.WarmUp(
                msg => RhinoApp.WriteLine(msg));

            return LoadReturnCode.Success;
        }

        // Shows the LaserFish docked toolbar once, the first time the plug-in loads.
        private void ShowToolbarOnce()
        {
            // The flag is saved only after the toolbar has been shown, so a skipped attempt is
            // tried again on the next load.
            if (Settings.GetBool(ToolbarShownKey, false))
                return;

            // Defer until Rhino is idle.
            RhinoApp.Idle += OnIdleShowToolbar;
        }

        private void OnIdleShowToolbar(object sender, EventArgs e)
        {
            // Unsubscribes first, so this runs once whether or not it succeeds.
            RhinoApp.Idle -= OnIdleShowToolbar;
            try
            {
                // The toolbar file is expected next to the plug-in assembly, with the same name
                // and a .rui extension.
                string ruiPath = System.IO.Path.ChangeExtension(Assembly.Location, ".rui");
                if (!System.IO.File.Exists(ruiPath))
                    return;

                // Reuses the toolbar file if it is already open, rather than opening it a second
                // time.
                var toolbarFile = RhinoApp.ToolbarFiles.FindByPath(ruiPath)
                                  ?? RhinoApp.ToolbarFiles.Open(ruiPath);
                if (toolbarFile == null)
                    return;

                // Docked toolbars only appear for groups flagged Visible.
                for (int i = 0; i < toolbarFile.GroupCount; i++)
                {
                    var group = toolbarFile.GetGroup(i);
                    if (group != null && !group.Visible)
                        group.Visible = true;
                }

                Settings.SetBool(ToolbarShownKey, true);
                SaveSettings();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"LaserFish: toolbar auto-show skipped - {ex.Message}");
            }
        }
    }
}
