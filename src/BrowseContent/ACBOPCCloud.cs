/*
 * Holds a list of cloud records and converts the whole list to and from an XML string with
 * XmlSerializer. Both directions go through a memory stream of UTF-8 bytes. Under the serializer's
 * default mapping, each public field and read/write property of a record becomes an element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace TaltaTor.BrowseContent
{
    
    public class ACBOPCCloud
    {
        public string Name;

        public int CloudId { get; set; }

        public bool IsLinked { get; set; }

        public DateTime LastModified { get; set; }

        public int EditionNumber { get; set; }
    }

    public class ACBOPCClouds
    {
        
       
            public List<ACBOPCCloud> Items { get; set; }

            /// <summary>
            /// Items starts empty, so callers can add records without a null check. XmlSerializer
            /// also runs this constructor before it fills the list.
            /// </summary>
            public ACBOPCClouds()
            {
                Items = new List<ACBOPCCloud>();
            }

            public static ACBOPCClouds DeserializeFromXml(string p_xmlString)
            {
                // Deserialize reads from a stream, so the text is first encoded as UTF-8 bytes.
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(p_xmlString));
                XmlSerializer serializer = new XmlSerializer(typeof(ACBOPCClouds));
                return (ACBOPCClouds)serializer.Deserialize(stream);
            }

            public static string SerializeToXml(ACBOPCClouds p_infoList)
            {
                MemoryStream stream = new MemoryStream();
                XmlSerializer serializer = new XmlSerializer(typeof(ACBOPCClouds));
                serializer.Serialize(stream, p_infoList);
                // The stream holds UTF-8 text, so it is decoded with the same encoding.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        
    }
}
