/*
 * Sets up Windows Forms rendering, then runs the tray application context with the command-line
 * arguments, unless another process with the same executable name is already running; it also
 * checks whether the current Windows user is in the Administrators role.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

namespace v275TrayApp
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string procName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

            // The current process is among the matches itself, so a count above one means another
            // instance exists and this one exits before any tray icon is created.
            if ( Process.GetProcessesByName( procName ).Count() > 1)
            {
                return;
            }

            Application.Run(new v275AppContext(args));
        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
