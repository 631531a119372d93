// Stand-in for the Revit program (Revit.exe): reads the add-in manifest beside it, starts the add-in, opens a project,
// runs the commands given in turn the way ribbon buttons do, shuts the add-in down, saves the project and prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.Host
{
    /// <summary>The stand-in Revit session, started from the command line.</summary>
    internal static class Program
    {
        private const string Manifest = "TaltaTor.addin";

        /// <summary>RevitHost.exe &lt;project&gt; &lt;command class or short name&gt; [&lt;command&gt; ...] [--SaveAs &lt;file&gt;]</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            int saveAsAt = Array.IndexOf(args, "--SaveAs");
            string[] commands = args.Skip(1).Take((saveAsAt < 0 ? args.Length : saveAsAt) - 1).ToArray();
            if (commands.Length == 0 || (saveAsAt >= 0 && saveAsAt != args.Length - 2) || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: RevitHost.exe <project.rvt> <command class or short name> [<command> ...] [--SaveAs <file>]");
                return 2;
            }
            string project = Path.GetFullPath(args[0]);
            string saveAs = saveAsAt >= 0 ? Path.GetFullPath(args[args.Length - 1]) : project;

            // Revit's main window fills the primary screen; the add-in centres its windows on it.
            RECT mainWindow = new RECT(System.Windows.Forms.Screen.PrimaryScreen.Bounds);
            DeclareMainWindow(ref mainWindow);

            RevitApplication application = new RevitApplication();
            UIControlledApplication controlled = new UIControlledApplication(application);
            List<Assembly> assemblies = new List<Assembly>();
            List<IExternalApplication> addIns = LoadAddIns(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Manifest), assemblies);
            foreach (IExternalApplication addIn in addIns)
            {
                Report(addIn.GetType().FullName + ".OnStartup", () => addIn.OnStartup(controlled));
            }

            UIApplication uiApplication = new UIApplication(application);
            Document document = uiApplication.OpenAndActivateDocument(project).Document;
            Console.WriteLine("opened " + project + ", selection: " + string.Join(", ", uiApplication.ActiveUIDocument.Selection.GetElementIds()));

            Windows.Watch();
            bool succeeded = true;
            foreach (string name in commands)
            {
                succeeded &= Run(FindCommand(assemblies, name), name, uiApplication);
            }

            foreach (IExternalApplication addIn in addIns)
            {
                Report(addIn.GetType().FullName + ".OnShutdown", () => addIn.OnShutdown(controlled));
            }
            document.SaveAs(saveAs);
            Console.WriteLine("saved " + saveAs);
            ProjectPrinter.Print(document);
            return succeeded ? 0 : 1;
        }

        /// <summary>Runs a command as its ribbon button does and reports its result; true when it succeeded.</summary>
        private static bool Run(Type commandType, string name, UIApplication uiApplication)
        {
            if (commandType == null)
            {
                Console.WriteLine("no command class " + name + " in the add-ins of " + Manifest);
                return false;
            }
            Result result = Result.Failed;
            string message = string.Empty;
            try
            {
                IExternalCommand command = (IExternalCommand)Activator.CreateInstance(commandType);
                result = command.Execute(new ExternalCommandData { Application = uiApplication }, ref message, new ElementSet());
            }
            catch (Exception e)
            {
                Console.WriteLine(commandType.FullName + ".Execute threw " + e);
            }
            Console.WriteLine(commandType.FullName + ": " + result + (string.IsNullOrEmpty(message) ? string.Empty : ", message: " + message));
            return result == Result.Succeeded;
        }

        /// <summary>Tells the user32 replacement (beside the add-in) the rectangle of Revit's main window.</summary>
        [DllImport("user32.dll")]
        private static extern void DeclareMainWindow(ref RECT rect);

        /// <summary>A window rectangle as user32 gives it: left, top, right, bottom.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(System.Drawing.Rectangle bounds)
            {
                Left = bounds.Left;
                Top = bounds.Top;
                Right = bounds.Right;
                Bottom = bounds.Bottom;
            }
        }

        /// <summary>Loads the assemblies of the manifest's add-ins (paths relative to it) and creates its applications.</summary>
        private static List<IExternalApplication> LoadAddIns(string manifest, List<Assembly> assemblies)
        {
            List<IExternalApplication> applications = new List<IExternalApplication>();
            foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn"))
            {
                string name = (string)addIn.Element("FullClassName");
                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifest), ((string)addIn.Element("Assembly")).Replace('\\', '/')));
                    assemblies.Add(assembly);
                    if ((string)addIn.Attribute("Type") == "Application")
                    {
                        applications.Add((IExternalApplication)Activator.CreateInstance(assembly.GetType(name, true)));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("add-in " + name + " not loaded: " + e.GetType().Name + ": " + e.Message);
                }
            }
            return applications;
        }

        /// <summary>The IExternalCommand class of that full name, or else of that short name, in the add-in assemblies.</summary>
        private static Type FindCommand(List<Assembly> assemblies, string name)
        {
            IEnumerable<Type> types = assemblies.SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null).ToArray();
                }
            }).Where(t => typeof(IExternalCommand).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            return types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
        }

        /// <summary>Calls an add-in's start-up or shut-down and reports its result or what it threw, as Revit logs it.</summary>
        private static void Report(string what, Func<Result> call)
        {
            try
            {
                Console.WriteLine(what + ": " + call());
            }
            catch (Exception e)
            {
                Console.WriteLine(what + " failed: " + e.GetType().FullName + ": " + e.Message);
            }
        }
    }
}
