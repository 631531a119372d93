/*
 * Window layout record for one form (name, product string, position, size and window state),
 * serialized as DataContract JSON. BoForms keeps a list of these.
 */
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent.Library
{
    [DataContract]
    public class BoFormModel
    {
        private const int VERSION_NUMBER = 1;
        [DataMember] public string FormName { get; set; }

        [DataMember] public string ProductName { get; set; }

        [DataMember] public Point Location { get; set; }

        [DataMember] public Size Size { get; set; }

        [DataMember] public FormWindowState WindowState { get; set; }

        [DataMember]
        internal int Version { get; set; }

        /// <summary>
        /// The constructor and Upgrade both stamp the current version, 1. Upgrade only rewrites
        /// that number and changes no layout field.
        /// </summary>
        public BoFormModel()
        {
            Version = VERSION_NUMBER;
        }

        public void Upgrade()
        {
            Version = VERSION_NUMBER;
        }
    }
}
