/*
 * Builds the add-in's Revit ribbon at startup. OnStartup records the application for VersionInfo,
 * hooks assembly resolution so Newtonsoft.Json loads from the add-in folder, creates the tab,
 * downloads the featured-manufacturer JSON and passes it to AddTaltaTorCommands. That method adds
 * one push button per AppStore command, grouped into panels by name with separators between
 * buttons. It then adds a dynamic panel of up to ten manufacturer buttons, whose links are stored
 * in static FeaturedManufacturer classes. OnShutdown unhooks the resolver and saves BoForms
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using TaltaTor.Library;
using TaltaTor.Library.Extensions;

using TaltaTor.BrowseContent;
using Newtonsoft.Json;

namespace TaltaTor.Ribbon
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class TaltaTorRibbon : IExternalApplication
	{
		private const string _kRibbonNameTaltaTorApps = "TaltaTor®";

		/// <summary>
		/// Only handles names containing Newtonsoft, and loads Newtonsoft.Json.dll from this
		/// assembly's folder when that file exists. Returning null leaves every other request
		/// unresolved by this handler.
		/// </summary>
		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (args.Name.Contains("Newtonsoft"))
			{
				var p_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				p_path = Path.Combine(p_path, "Newtonsoft.Json.dll");
				if (File.Exists(p_path))
				{
					return Assembly.LoadFrom(p_path);
				}
			}
			return null;
		}

		public Result OnStartup(UIControlledApplication p_controlledApplication)
		{

			VersionInfo.SetApplication(p_controlledApplication.ControlledApplication);

			// Hooked before AddTaltaTorCommands, whose JSON parsing through Bim.LoadJson needs
			// Newtonsoft.Json.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
			try { p_controlledApplication.CreateRibbonTab(_kRibbonNameTaltaTorApps); } catch { } //Error while tab is alreay created
			// A null result from a failed download is only used inside the try block that follows
			// the command loop, so it cannot stop the command buttons from being added.
			string p_featuredJson = FeaturedManufacturers.GetFeaturedManufacturers();


			AddTaltaTorCommands(p_controlledApplication, p_featuredJson);
			return Result.Succeeded;
		}

		private void AddTaltaTorCommands(UIControlledApplication p_controlledApplication, string p_featuredManufacturersXml)
		{
			var p_appStore = AppStore.Data;
			// Without AppStore data no panel is created, not even the dynamic one.
			if (p_appStore == null)
			{
				return;
			}

			var p_ribbonPanels = new Dictionary<string, RibbonPanel>();
			// Commands with an empty PanelName are placed on the dictionary's first entry.
			p_ribbonPanels.Add(p_appStore.PanelName, p_controlledApplication.CreateRibbonPanel(_kRibbonNameTaltaTorApps, p_appStore.PanelName));
			RibbonPanel p_rpl = null;

			var p_reletivePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Images come from a Resources folder next to the assembly's folder. For an assembly
			// in C:\Add\bin, images load from C:\Add\Resources\.
			var p_absolutePath = Path.GetDirectoryName(p_reletivePath) + "\\Resources\\";

			var p_contextualHelper = new ContextualHelp(ContextualHelpType.Url, Defined.protocol + "info.contentportal.example/revit-help");

			var p_separators = new Dictionary<string, int>();

			var p_revitMajor = ACHelper.GetDllVersion().Split("\\.").Get(3).ToInt();


			// With this flag true, every command marked Beta is skipped.
			var _isCurrentBetaVersion = true;
			foreach (var p_cmd in p_appStore.Commands)
			{

				if (p_cmd.Beta && _isCurrentBetaVersion)
				{
					continue;
				}

				// Command assemblies are loaded from the add-in's own folder, unlike images, which
				// come from Resources.
				var p_absolutePathFile = p_reletivePath + "\\" + p_cmd.File;
				if (p_cmd.PanelName.IsEmpty() == false)
				{
					if (p_ribbonPanels.ContainsKey(p_cmd.PanelName) == false)
					{
						p_ribbonPanels.Add(p_cmd.PanelName, p_controlledApplication.CreateRibbonPanel(_kRibbonNameTaltaTorApps, p_cmd.PanelName));
					}
					p_rpl = p_ribbonPanels[p_cmd.PanelName];
				}
				else
				{
					p_rpl = p_ribbonPanels.FirstOrDefault().Value;
				}

				// p_separators counts the buttons already placed on each panel, so a separator
				// precedes every button except the panel's first. For example, three buttons on
				// one panel get two separators.
				if (p_separators.ContainsKey(p_rpl.Name) == false)
				{
					p_separators.Add(p_rpl.Name, 0);
				}
				if (p_separators[p_rpl.Name] > 0)
				{
					p_rpl.AddSeparator();
				}

				var p_name = p_cmd.Name;
				// Replaces the literal backslash-r from the data with a real carriage return,
				// giving the label a line break.
				p_name = p_name.Replace("\\r", "\r");


				// The button's internal name is the class name after its last dot, so A.B.OpenTool
				// becomes OpenTool.
				var p_bpd = new PushButtonData(GetOnlyClassName(p_cmd.ClassName), p_name, p_absolutePathFile, p_cmd.ClassName);
				var p_item = p_rpl.AddItem(p_bpd) as PushButton;
				// The large image and tooltip image files must exist: Image.FromFile throws
				// otherwise, and the exception leaves OnStartup. Only the small image is optional.
				p_item.LargeImage = GetBitmapImage(System.Drawing.Image.FromFile(p_absolutePath + p_cmd.Image));


				if (File.Exists(p_absolutePath + p_cmd.SmallImage))
				{
					p_item.Image = GetBitmapImage(System.Drawing.Image.FromFile(p_absolutePath + p_cmd.SmallImage));
				}
				else
				{
					//Small image not provided, Using Big image as fail save
					p_item.Image = p_item.LargeImage;
				}

				p_item.ToolTip = p_cmd.ToolTip;
				p_item.ToolTipImage = GetBitmapImage(System.Drawing.Image.FromFile(p_absolutePath + p_cmd.ToolTipImage));
				p_item.SetContextualHelp(p_contextualHelper);
				// Disabled commands still get a button, which is shown greyed out.
				p_item.Enabled = !p_cmd.Disabled;

				//count separtors
				p_separators[p_rpl.Name]++;

			}




			try
			{
				// The dynamic panel is created even when no manufacturer data arrived. Any failure
				// in this block is written to the console, and the buttons already added stay in
				// place.
				p_rpl = p_controlledApplication.CreateRibbonPanel(_kRibbonNameTaltaTorApps, p_appStore.DynamicPanelName);

				if (p_featuredManufacturersXml.IsEmpty() == false)
				{
					var p_manufacturer = ReadManufacturersJson(p_featuredManufacturersXml);

					var i = 0;
					foreach (var manufacturer in p_manufacturer.Manufacturers)
					{
						if (i != 0)
						{
							p_rpl.AddSeparator();
						}

						var p_absPath = p_reletivePath + "\\AlreTix.dll";
						// Button i is bound to class FeaturedManufacturer(i+1) in AlreTix.dll.
						// The switch and the cap below cover classes 1 through 10.
						var p_className = "TaltaTor.BrowseContent.FeaturedManufacturer" + (i + 1).ToString();

						var p_bpd = new PushButtonData(manufacturer.Name, manufacturer.Name.Replace("\\r", "\r"), p_absPath, p_className);
						var p_item = p_rpl.AddItem(p_bpd) as PushButton;
						BitmapImage image = new BitmapImage();
						image.BeginInit();
						// Icon must be an absolute URI. A relative or malformed value throws here
						// and ends the loop through the outer catch, keeping the earlier buttons.
						image.UriSource = new Uri(manufacturer.Icon);
						image.EndInit();

						p_item.LargeImage = image;

						p_item.Image = p_item.LargeImage;

						p_item.ToolTip = manufacturer.Name;
						p_item.ToolTipImage = p_item.LargeImage;
						p_item.SetContextualHelp(p_contextualHelper);

						i++;

						// After the increment, i selects the static class that stores this
						// manufacturer's link. For example, the third manufacturer sets
						// FeaturedManufacturer3.Url.
						switch (i)
						{
							case 1:
								FeaturedManufacturer1.Url = manufacturer.Url;
								break;
							case 2:
								FeaturedManufacturer2.Url = manufacturer.Url;
								break;
							case 3:
								FeaturedManufacturer3.Url = manufacturer.Url;
								break;
							case 4:
								FeaturedManufacturer4.Url = manufacturer.Url;
								break;
							case 5:
								FeaturedManufacturer5.Url = manufacturer.Url;
								break;
							case 6:
								FeaturedManufacturer6.Url = manufacturer.Url;
								break;
							case 7:
								FeaturedManufacturer7.Url = manufacturer.Url;
								break;
							case 8:
								FeaturedManufacturer8.Url = manufacturer.Url;
								break;
							case 9:
								FeaturedManufacturer9.Url = manufacturer.Url;
								break;
							case 10:
								FeaturedManufacturer10.Url = manufacturer.Url;
								break;
						}

						// An eleventh or later manufacturer in the list never gets a button.
						if (i == 10)
						{
							break;
						}


					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}

		}

		public Result OnShutdown(UIControlledApplication p_application)
		{
			AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
			// Settings are saved through the BoForms singleton on each shutdown.
			TaltaTor.BrowseContent.Library.BoForms.Instance.SaveSettings();
			return Result.Succeeded;
		}

		/// <summary>
		/// Used to Read Manufacturers Json
		/// </summary>
		/// <param name="p_featuredManufacturersJson"> Featured Manufacturers Json </param>
		/// <returns></returns>
		private Bim ReadManufacturersJson(string p_featuredManufacturersJson)
		{
			Bim _featuredBim = new Bim();

			_featuredBim.LoadJson(p_featuredManufacturersJson);
			return _featuredBim;
		}




		/// <summary>
		/// Used to Read Manufacturers Xml
		/// </summary>
		/// <param name="p_featuredManufacturersXml"> Featured Manufacturers Xml </param>
		/// <returns></returns>
		private Bim ReadManufacturersXml(string p_featuredManufacturersXml)
		{

			// DTD processing is prohibited, so a document containing a DTD fails to load with an
			// exception.
			var xmlReader = new XmlTextReader(new StringReader(p_featuredManufacturersXml)) { DtdProcessing = DtdProcessing.Prohibit };

			var xmlDoc = new XmlDocument();
			xmlDoc.Load(xmlReader);

			// get the root element
			XmlNode rootNode = xmlDoc.SelectSingleNode("/*");

			var p_bopcManufacturer = new Bim();

			// Expects the root's Manufacturers child to hold one element per manufacturer, each
			// with Name, Icon, Url and SortOrder attributes. A missing element or attribute, or a
			// child node that has no attributes, throws NullReferenceException.
			var p_manufacturerNodes = rootNode.SelectSingleNode("Manufacturers").ChildNodes; //manufacturers

			foreach (XmlNode node in p_manufacturerNodes)
			{
				var m = new ManufacturersModel();
				m.Name = node.Attributes["Name"].Value;
				m.Icon = node.Attributes["Icon"].Value;
				m.Url = node.Attributes["Url"].Value;
				m.SortOrder = node.Attributes["SortOrder"].Value;
				p_bopcManufacturer.Manufacturers.Add(m);
			}

			return p_bopcManufacturer;
		}

		#region Utlity Functions
		private BitmapImage GetBitmapImage(System.Drawing.Image p_image)
		{
			var _imageStream = new MemoryStream();
			// The image is re-encoded in its original format so WPF can decode it from memory,
			// from the stream's start; the image itself, and with it its file, is then released.
			p_image.Save(_imageStream, p_image.RawFormat);
			_imageStream.Position = 0;
			p_image.Dispose();
			var _bitmapImage = new BitmapImage();
			_bitmapImage.BeginInit();
			_bitmapImage.StreamSource = _imageStream;
			_bitmapImage.EndInit();
			return _bitmapImage;
		}

		private string GetOnlyClassName(string p_className)
		{
			// With no dot, LastIndexOf returns -1, so Substring(0) returns the whole name.
			var p_index = p_className.LastIndexOf('.');
			return p_className.Substring(p_index + 1);
		}
		#endregion


	}
}
