/*
 * Holds a list of featured manufacturers, each with a name, icon, URL and sort order kept as
 * strings. It fills that list from JSON text, and falls back to an empty list when the text is
 * empty or cannot be parsed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    public class Bim
    {
        public Bim()
        {
            this.Manufacturers = new List<ManufacturersModel>();
        }

        public List<ManufacturersModel> Manufacturers { get; set; }

        /// <summary>
        /// Empty input, or any exception from the check or from deserializing, leaves Manufacturers
        /// as a new empty list, so a bad payload never escapes as an exception.
        /// </summary>
        internal void LoadJson(string json)
        {
            try
            {
                if (!json.IsEmpty())
                    Manufacturers = JsonConvert.DeserializeObject<List<ManufacturersModel>>(json);
                else
                    Manufacturers = new List<ManufacturersModel>();
            }
            catch
            {
                Manufacturers = new List<ManufacturersModel>();
            }
        }
    }

    public class ManufacturersModel
    {
        /// <summary>
        /// XmlAttribute makes XmlSerializer treat each property as an attribute of the manufacturer
        /// element; JSON loading ignores these markers.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Icon { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string SortOrder { get; set; }
    }
}
