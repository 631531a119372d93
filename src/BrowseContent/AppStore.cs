/*
 * Loads ribbon command settings once, in the static constructor, and exposes the result through
 * the static Data property. The settings come from an XML file in a SupportingFiles folder one
 * level above the assembly's own folder. Each child of the Commands element becomes a Command with
 * its name, class, images, tooltip and file, while PanelName, Disabled and Beta are optional. When
 * the file is absent, Data stays null, so readers must check it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    public class AppStore
    {
        public AppStore()
        {
            Commands = new List<Command>();
        }
        public string DynamicPanelName { get; set; }
        public string PanelName { get; set; }
        public string Browser { get; set; }
        public List<Command> Commands { get; set; }

        /// <summary>
        /// Shared instance filled by the static constructor. It is null when the XML file does not
        /// exist.
        /// </summary>
        public static AppStore Data { get; set; }

        static AppStore()
        {
            Data = AppStore.ReadAppstoreXml();
        }

        private static AppStore ReadAppstoreXml()
        {
            AppStore appstore = null;
            // The two GetDirectoryName calls step up from the assembly file to its folder and then
            // to that folder's parent. For an assembly at C:\App\bin\x.dll the path becomes
            // C:\App\SupportingFiles\RibbonCommands.xml.
            string xmlFile = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\SupportingFiles\\RibbonCommands.xml";
            if (File.Exists(xmlFile))
            {
                using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
                {
                    appstore = new AppStore();
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(fs);
                    XmlNode rootNode = xmlDoc.SelectSingleNode("/*");
                    // DynamicPanelName, PanelName and Browser must exist. SelectSingleNode returns
                    // null for a missing element, and reading InnerText on null throws.
                    appstore.DynamicPanelName = rootNode.SelectSingleNode("DynamicPanelName").InnerText;
                    appstore.PanelName = rootNode.SelectSingleNode("PanelName").InnerText;
                    appstore.Browser = rootNode.SelectSingleNode("Browser").InnerText;
                    // Every child of Commands is read as one command, so each child must hold
                    // Name, ClassName, Image, ToolTip, ToolTipImage and File elements.
                    foreach (XmlNode commNode in rootNode.SelectSingleNode("Commands").ChildNodes)
                    {
                        Command adc = new Command();
                        adc.Name = commNode.SelectSingleNode("Name").InnerText;
                        adc.ClassName = commNode.SelectSingleNode("ClassName").InnerText;
                        adc.Image = commNode.SelectSingleNode("Image").InnerText;
                        // The small image path is derived from Image, so 'open-32.png' becomes
                        // 'open-16.png'. A name without '-32.png' is kept unchanged.
                        adc.SmallImage = commNode.SelectSingleNode("Image").InnerText.Replace("-32.png", "-16.png");
                        adc.ToolTip = commNode.SelectSingleNode("ToolTip").InnerText;
                        adc.ToolTipImage = commNode.SelectSingleNode("ToolTipImage").InnerText;
                        adc.File = commNode.SelectSingleNode("File").InnerText;
                        var panelNode = commNode.SelectSingleNode("PanelName");
                        if (panelNode != null)
                        {
                            adc.PanelName = panelNode.InnerText;
                        }
                        // Disabled keeps its default of false when the element is absent.
                        if (commNode.SelectSingleNode("Disabled") != null)
                        {
                            // Only 'true', in any letter case, sets Disabled. Text such as 'yes'
                            // or '1' leaves it false.
                            adc.Disabled = commNode.SelectSingleNode("Disabled").InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                        // panelNode is reused here for the optional Beta element. Beta stays false
                        // when that element is absent.
                        panelNode = commNode.SelectSingleNode("Beta");
                        if (panelNode != null)
                        {
                            adc.Beta = panelNode.InnerText.ToBool();
                        }
                        appstore.Commands.Add(adc);
                    }
                    fs.Close();
                }
            }
            return appstore;
        }
    }

    public class Command
    {
        public Command()
        {

        }

        public string Name { get; set; }
        public string ClassName { get; set; }
        public string Image { get; set; }
        public string ToolTip { get; set; }
        public string ToolTipImage { get; set; }
        public bool Disabled { get; set; }
        public string File { get; set; }
        /// <summary>
        /// SmallImage and PanelName have internal setters, so only this assembly, here the XML
        /// reader, assigns them.
        /// </summary>
        public string SmallImage { get; internal set; }
        public string PanelName { get; internal set; }
        public bool Beta { get; set; }
    }
}
