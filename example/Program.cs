// Example host: does the CAD program's part for the plug-in, without a display. It creates the
// Eto application and an empty document, loads the plug-in, then runs one command per line of
// standard input (its English name); a dialog's answer is the next line.
// Start: run stubs/AccountServer on a port, then
//   LASERFISH_API=http://127.0.0.1:PORT dotnet run --project example
using System;
using System.IO;
using Eto.Forms;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

new Application(new Eto.Headless.HeadlessPlatform());
RhinoDoc.Create(null);
RhinoEtoApp.MainWindow = new Form { Title = "Rhino" };

if (!PlugIn.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "solvidex.dll")))
{
    Console.WriteLine("The plug-in did not load.");
    return 1;
}
Idle();

string line;
while ((line = Console.ReadLine()) != null)
{
    string name = line.Trim();
    if (name.Length == 0)
        continue;
    if (RhinoApp.RunScript(name, true))
        Console.WriteLine($"{name}: {Rhino.Commands.Command.LastCommandResult}");
    else
        Console.WriteLine("Unknown command: " + name);
    Idle();
}
return 0;

// Between commands the host runs what was queued for the UI thread, then raises Idle.
static void Idle()
{
    Application.Instance.RunIteration();
    RhinoApp.RaiseIdle();
}
