// Stand-in for the Revit program (Revit.exe): reads the add-in manifest beside it, starts the add-in, opens a project,
// runs one command the way a ribbon button does, shuts the add-in down, saves the project and prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>RevitHost.exe &lt;project&gt; &lt;command class or short name&gt; [--SaveAs &lt;file&gt;]</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if ((args.Length != 2 && !(args.Length == 4 && args[2] == "--SaveAs")) || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: RevitHost.exe <project.rvt> <command class or short name> [--SaveAs <file>]");
                return 2;
            }
            string project = Path.GetFullPath(args[0]);
            string saveAs = args.Length == 4 ? Path.GetFullPath(args[3]) : project;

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

            Type commandType = FindCommand(assemblies, args[1]);
            Result result = Result.Failed;
            if (commandType == null)
            {
                Console.WriteLine("no command class " + args[1] + " in the add-ins of " + Manifest);
            }
            else
            {
                Windows.Watch();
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
            }

            foreach (IExternalApplication addIn in addIns)
            {
                Report(addIn.GetType().FullName + ".OnShutdown", () => addIn.OnShutdown(controlled));
            }
            document.SaveAs(saveAs);
            Console.WriteLine("saved " + saveAs);
            ProjectPrinter.Print(document);
            return result == Result.Succeeded ? 0 : 1;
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
