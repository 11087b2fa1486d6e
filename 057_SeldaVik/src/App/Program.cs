/*
 * Entry point of the player: it adds the lib folder beside the executable to the process search
 * path, hides the cursor, sets up Windows Forms and hands control to the application starter. The
 * starter calls PrepareMainForm with the window it finds in the project. PrepareMainForm hooks
 * Escape and form disposal so that both tear the starter down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.IO;
using SeldaVik.DX11;
using SeldaVik.DX11.Gui;
using SeldaVik.Player.BootStrap;
using SeldaVik.Runtime;

namespace SeldaVik.App
{
    static class Program
    {
        private static FlareApplicationStarter applicationStarter;
        private static Form mainForm;

        [STAThread]
        static void Main()
        {
			var appPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);

			var path = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process);
			var libPath = System.IO.Path.Combine(appPath, "lib");

			// Changes the path only for this process: with the executable in folder X, the entry
			// X\lib\ is added after the existing ones, so native libraries placed there are found
			// when loaded.
			path += ";" + libPath + "\\";

			Environment.SetEnvironmentVariable("Path", path, EnvironmentVariableTarget.Process);

            Cursor.Hide();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Start();
        }

        private static void Frm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                applicationStarter.Dispose();
            }
        }

        private static void Control_Disposed(object sender, EventArgs e)
        {
            applicationStarter.Dispose();
        }

        private static void PrepareMainForm(Form form)
        {
            mainForm = form;

            mainForm.KeyDown += Frm_KeyDown;
            mainForm.Disposed += Control_Disposed;
        }

        private static void Start()
        {
            applicationStarter = new FlareApplicationStarter("SeldaVik.Player");
            // No window is passed, so the starter looks for one in the loaded project; Start
            // blocks in the render loop until the window closes.
            applicationStarter.Start(null, PrepareMainForm);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = args.Name.Split(",".ToArray())[0];
            Assembly ass = AppDomain.CurrentDomain.GetAssemblies().Where(at => at.FullName.Split(",".ToArray())[0] == name).FirstOrDefault();

            if (ass != null)
                return ass;

            var resourceName = "SeldaVik.Player.embed." + name + ".dll";
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            byte[] buffer;

            using (var data = new System.IO.BinaryReader(stream))
                buffer = data.ReadBytes((int)stream.Length);

            var current = Assembly.Load(buffer);
            stream.Dispose();

            return current;
        }
    }
}
