/*
 * Entry point for the player. It extends the process Path with the lib and dependencies folders
 * next to the executable, installs an assembly resolver backed by embedded resources, hides the
 * cursor, and hands control to FlareApplicationStarter. The main form it receives is hooked so
 * that pressing Escape or disposing the form disposes the starter. Any exception during startup
 * ends in a message box showing its message.
 */
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Player.BootStrap;
using SeldaVik.Player.BootStrap.Modules;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SeldaVik.App
{
    static class Program
    {
        static FlareApplicationStarter applicationStarter;
        static Form mainForm;
        static string libpath;

        [STAThread]
        static void Main()
        {

            try
            {
            string path = Path.GetDirectoryName(Application.ExecutablePath);
            var envpath = Environment.GetEnvironmentVariable("Path",EnvironmentVariableTarget.Process);

            libpath = Path.Combine(path, "lib");
            // Each folder is appended with a trailing backslash. For an executable in folder X,
            // this adds ;X\lib\ and then ;X\dependencies\.
            envpath += $";{libpath}"+"\\";

            libpath = Path.Combine(path, "dependencies");
            envpath += $";{libpath}" + "\\";

            // The resolver is attached before Start, so assembly loads triggered by the starter
            // can fall back to it.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // The change applies to the process environment only, so native library lookups in
            // this process see the extra folders.
            Environment.SetEnvironmentVariable("Path", envpath, EnvironmentVariableTarget.Process);

            Cursor.Hide();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        private static void Frm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) applicationStarter.Dispose();
        }

        private static void Control_Disposed(object sender, EventArgs e)
        {
            applicationStarter.Dispose();
        }

        static void PrepareMainForm(Form form)
        {
            mainForm = form;
            mainForm.KeyDown += Frm_KeyDown;
            mainForm.Disposed += Control_Disposed;

        }

        static void Start()
        {
            applicationStarter = new FlareApplicationStarter("SeldaVik.Player");
            applicationStarter.Start(null,PrepareMainForm);

        }



        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            // Only the simple name before the first comma is compared, so an already loaded
            // assembly of any version or culture satisfies the request.
            var hint = args.Name
             .Split(",".ToCharArray())[0];

            var javascriptAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .Where(at => at.FullName.Split(",".ToCharArray())[0] == hint).FirstOrDefault();

            if (javascriptAssembly != null)
                return javascriptAssembly;

              // Failing that, the assembly is read from a manifest resource named after the simple
              // name. Returning null lets the load fail as usual.
              var so = $"SeldaVik.Player.references.{hint}.dll" ;
              var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(so);

            if (stream == null)
            {
                return null;
            }

            using (var reader = new BinaryReader(stream))
            {
                var bytes = reader.ReadBytes((int)stream.Length);
                // The whole stream is read into memory and loaded from the raw bytes.
                var assembly = System.Reflection.Assembly.Load(bytes);
                stream.Dispose();
             return assembly;

            }


        }

    }
}
