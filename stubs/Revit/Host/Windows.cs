// Stand-in for the Revit program's desktop: reports the windows the add-in opens and, in place of a window
// manager's close button, closes the front one when Enter is pressed on the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Autodesk.Revit.Host
{
    /// <summary>Watches the open windows while a command pumps messages.</summary>
    internal static class Windows
    {
        private static readonly HashSet<Form> s_seen = new HashSet<Form>();
        private static int s_closeRequests;

        /// <summary>Starts watching: a console reader counts Enter presses, a UI timer acts on them.</summary>
        internal static void Watch()
        {
            Thread reader = new Thread(() =>
            {
                while (Console.ReadLine() != null)
                {
                    Interlocked.Increment(ref s_closeRequests);
                }
            });
            reader.IsBackground = true;
            reader.Start();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) => Tick();
            timer.Start();
        }

        private static void Tick()
        {
            List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            foreach (Form form in open.Where(f => s_seen.Add(f)))
            {
                Console.WriteLine("window opened: \"" + form.Text + "\" (Enter on this console closes the front window)");
            }
            if (Interlocked.Exchange(ref s_closeRequests, 0) > 0 && open.Count > 0)
            {
                Form front = open.Last();
                Console.WriteLine("closing window \"" + front.Text + "\"");
                front.Close();
            }
        }
    }
}
