/*
 * Starts the player: puts the executable's lib folder on the process PATH, lets managed
 * dependencies load from resources embedded in the executable, hides the cursor, sets WinForms
 * defaults and hands control to FlareApplicationStarter. The main form the starter passes back
 * gets handlers that dispose the starter on Escape or when the form is disposed.
 */
using SeldaVik.Player.BootStrap;
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;

namespace SeldaVik.App
{
    static class Program
    {
        private static FlareApplicationStarter applicationStarter;
        private static Form mainForm;

        private static string libpath = "";

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            var dir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            var path = System.Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process);
            libpath = Path.Combine(dir, "lib");
            // Appending the lib folder to PATH lets Windows find native libraries there when they
            // are loaded by name.
            path = path + ";" + libpath + "\\";

            //hook lib extraction
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;


            // The variable changes only for this process and the children it starts afterwards.
            System.Environment.SetEnvironmentVariable("Path", path, EnvironmentVariableTarget.Process);

            Cursor.Hide();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Start();
        }

        static void Frm_KeyDown(object sender, KeyEventArgs e)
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

        /// <summary>
        /// Given to the starter as its callback for the main form, which is kept in mainForm.
        /// </summary>
        static void PrepareMainForm(Form form)
        {
            mainForm = form;
            mainForm.KeyDown += Frm_KeyDown;
            mainForm.Disposed += Control_Disposed;
        }

      
        static void Start()
        {
            applicationStarter = new FlareApplicationStarter("SeldaVik.Player");
            applicationStarter.Start(null, PrepareMainForm);
        }


        /// <summary>
        /// Resolves a managed assembly by its simple name, ignoring version, culture and key: first
        /// from those already loaded, then from a resource named
        /// "SeldaVik.Player.lib.&lt;name&gt;.dll" embedded in this executable. Returns null when
        /// neither exists, so the runtime reports the usual load failure.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = args.Name.Split(",".ToCharArray())[0];

            var ass = AppDomain.CurrentDomain.GetAssemblies()
                .Where(at => at.FullName.Split(",".ToCharArray())[0] == name).FirstOrDefault();

            if(ass != null)
            {
                return ass;
            }

            var resource = "SeldaVik.Player.lib." + name + ".dll";

            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);

            if (stream == null)
            {
                return null;
            }

            byte[] b;
            using (var mss = new BinaryReader(stream))
            {
               // The whole resource is read at once, with its length cast to int.
               b = mss.ReadBytes((int)stream.Length);
            }

            // Loaded from bytes, the assembly has no file location.
            var assembly = Assembly.Load(b);

            stream.Dispose();

            return assembly;
        }
       
    }
}
