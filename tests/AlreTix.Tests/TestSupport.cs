using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DotNetBrowser;
using DotNetBrowser.WinForms;
using TaltaTor.BrowseContent;
using Xunit;

// One UI thread at a time: the dialogs pump messages while they wait for the page.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlreTix.Tests
{
    /// <summary>
    /// Opens projects in the Revit stand-in the way the host does. Its first use tells the add-in the Revit
    /// version, which Config needs before it resolves the settings folder (where .ci/run wrote backend.txt).
    /// </summary>
    internal static class RevitSession
    {
        public static readonly Application App = new Application();

        static RevitSession()
        {
            VersionInfo.SetApplication(App);
        }

        /// <summary>Makes sure the add-in knows the Revit version.</summary>
        public static void Init()
        {
        }

        /// <summary>Writes the project JSON to a fresh file, opens it and returns the command data a button gets.</summary>
        public static ExternalCommandData Open(string p_projectJson)
        {
            var path = Path.Combine(TempFolder(), "project.rvt");
            File.WriteAllText(path, p_projectJson);
            var uiApp = new UIApplication(App);
            uiApp.OpenAndActivateDocument(path);
            return new ExternalCommandData { Application = uiApp };
        }

        /// <summary>Runs a command as a ribbon button does.</summary>
        public static Result Run(IExternalCommand p_command, ExternalCommandData p_data, out string p_message)
        {
            p_message = string.Empty;
            return p_command.Execute(p_data, ref p_message, new ElementSet());
        }

        public static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "alretix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Plays the page's side: a WinForms timer, run by the add-in's own DoEvents loops, calls page functions on
    /// the browser of an open window, as the portal's script would.
    /// </summary>
    internal static class Page
    {
        /// <summary>Runs the step on every tick until it returns true.</summary>
        public static void Play(Func<bool> p_step)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (p_step())
                {
                    timer.Stop();
                    timer.Dispose();
                }
            };
            timer.Start();
        }

        /// <summary>Once an open window's page offers the function, calls it with the arguments.</summary>
        public static void Call(string p_function, params object[] p_args)
        {
            Play(() =>
            {
                var browser = Find(p_function);
                if (browser == null)
                {
                    return false;
                }
                browser.CallFunction(p_function, p_args);
                return true;
            });
        }

        /// <summary>The browser of the open window whose page offers the function, or null.</summary>
        public static Browser Find(string p_function)
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .SelectMany(f => f.Controls.OfType<WinFormsBrowserView>())
                .Select(v => v.Browser)
                .FirstOrDefault(b => b.HasFunction(p_function));
        }
    }
}
