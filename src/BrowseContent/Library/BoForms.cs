/*
 * Remembers window position and size by form name and restores them when a form is shown.
 * PlaceForm looks up a saved layout and then does one of three things: it maximizes the form,
 * reuses a saved rectangle that fits the current screen, or centers the form on the host process
 * window. It also hooks FormClosing so that AddForm copies the closing form's state into Layouts.
 * Layouts is read from the UiSettings user setting when the single instance is first created. Only
 * SaveSettings writes it back, so state collected on close lasts only in memory until SaveSettings
 * is called.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.Library.Extensions;
using TaltaTor.Library;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent.Library
{
    public class BoForms
    {
        private static BoForms _instance;

        [DllImport("User32.dll")]
        public static extern int SetProcessDPIAware();

        public static BoForms Instance
        {
            get
            {
                // Created on first access, and the constructor reads the stored layouts at that
                // moment.
                if (_instance == null)
                {
                    _instance = new BoForms();
                }
                return _instance;
            }
        }

        public List<BoFormModel> Layouts { get; set; }


        private BoForms()
        {
            Layouts = LoadSettings();
        }

        /// <summary>
        /// Marks the whole process as DPI aware through User32. This affects every window in the
        /// process, not only forms placed here.
        /// </summary>
        public void FixDpi()
        {
            SetProcessDPIAware();
        }

        public void PlaceForm(System.Windows.Forms.Form form)
        {
            PlaceForm(form, true, true);
        }

        public void PlaceForm(System.Windows.Forms.Form form, bool showInTaskbar, bool topMost)
        {
            // Done before any size is read or set, so the form scales by DPI before placement.
            FixDisplayScaling(form);

            form.StartPosition = FormStartPosition.Manual;

            form.ShowInTaskbar = showInTaskbar;

            Rectangle bounds = System.Windows.Forms.Screen.FromControl(form).Bounds;

            if (topMost)
            {
                form.SetTopMost(true);
            }

            //Windows position
            form.FormClosing += Form_FormClosing;
            
            // Layouts are matched by form Name and the first match wins, so forms that share a
            // Name share one saved layout.
            BoFormModel layout = Layouts.Where(f => f.FormName.IsEqualTo(form.Name)).FirstOrDefault();

            if (layout != null)
            {
                // A maximized layout applies only the window state. The saved location and size
                // are not used.
                if (layout.WindowState == FormWindowState.Maximized)
                {
                    form.WindowState = layout.WindowState;
                    return;
                }

                // The saved rectangle is reused only if it lies wholly inside the screen that
                // holds the form and its corner coordinates are not negative. A window saved on a
                // monitor left of or above the primary one therefore falls through to centering.
                if (layout.Location.X >= bounds.Left && layout.Location.Y >= bounds.Top && bounds.Right >= layout.Location.X + layout.Size.Width && bounds.Bottom >= layout.Location.Y + layout.Size.Height &&
                    layout.Location.X >= 0 && layout.Location.Y >= 0)
                {

                    form.Location = layout.Location;
                    form.Size = layout.Size;
                    return;
                }
            }

            // Fallback is to center on the host process window. The arithmetic below treats the
            // list as left, top, right, bottom. For example, [0, 0, 1920, 1080] with an 800x600
            // form gives (560, 240).
            List<int> rect = ProcessUtils.GetRectangle(ProcessUtils.GetCurrentProcessHandle().Handle);

            Point loc = new Point((rect[0] + rect[2] - form.Width) / 2, (rect[1] + rect[3] - form.Height) / 2);
            form.Location = loc;
        }

        /// <summary>
        /// Inserts or updates the in-memory record for this form's Name with its current state,
        /// size and location, and stamps it with the add-on version from VersionInfo. Nothing is
        /// persisted here.
        /// </summary>
        public void AddForm(System.Windows.Forms.Form form)
        {
            bool isNew = false;
            BoFormModel formLocation = Layouts.Where(f => f.FormName.IsEqualTo(form.Name)).FirstOrDefault();
            if (formLocation == null)
            {
                formLocation = new BoFormModel();
                isNew = true;
            }


            if (formLocation != null)
            {
                formLocation.WindowState = form.WindowState;
                formLocation.Location = form.Location;
                formLocation.Size = form.Size;
                formLocation.FormName = form.Name;
                formLocation.ProductName = VersionInfo.AddOnVersion;
                if (isNew)
                {
                    Layouts.Add(formLocation);
                }
            }
        }

        private void Form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            System.Windows.Forms.Form form = sender as System.Windows.Forms.Form;
            if (form != null)
            {
                AddForm(form);
            }
        }

        /// <summary>
        /// Deserializes the UiSettings string as a JSON array of BoFormModel, or returns an empty
        /// list when the setting is empty. Stored Version values are not upgraded on load.
        /// </summary>
        public static List<BoFormModel> LoadSettings()
        {
            if (!Settings.Default.UiSettings.IsEmpty())
            {
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Settings.Default.UiSettings));
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<BoFormModel>));
                stream.Position = 0;
                return (List<BoFormModel>)serializer.ReadObject(stream);
            }
            return new List<BoFormModel>();
        }

        /// <summary>
        /// Serializes all of Layouts to JSON, replaces the UiSettings user setting with it, and
        /// saves the settings store.
        /// </summary>
        public void SaveSettings()
        {
            var stream = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<BoFormModel>));
            serializer.WriteObject(stream, Layouts);
            stream.Position = 0;
            string data = new StreamReader(stream).ReadToEnd();
            global::TaltaTor.BrowseContent.Properties.Settings.Default.UiSettings = data;
            global::TaltaTor.BrowseContent.Properties.Settings.Default.Save();
        }

        public static void FixDisplayScaling(System.Windows.Forms.Form form)
        {
            form.AutoScaleMode = AutoScaleMode.Dpi;
        }
    }
}
