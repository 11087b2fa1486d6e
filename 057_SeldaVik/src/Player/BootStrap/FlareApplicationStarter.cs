/*
 * Loads the embedded project and runs it in a render loop. The constructor builds the container,
 * installs the shared effect cache and converter registry as static globals, creates the root
 * patch, loads the project file from embedded resources and assembles the frame loop. Start then
 * finds the project's window, makes it a borderless maximized form, starts the timeline and drives
 * one Begin, Evaluate, End cycle per loop pass until the window closes. Dispose releases the
 * window and the container and asks the application to exit.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.IO;
using SeldaVik.Core.Input;
using SeldaVik.DX11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;
using SharpDX.Windows;

namespace SeldaVik.Player.BootStrap
{
    public class FlareApplicationStarter : IDisposable
    {
        private readonly Project project;
        private readonly CompositionRoot compositionRoot;
        private readonly AppMainLoop mainloop;
        private Form mainWindow;


        public FlareApplicationStarter(string rootNamespace)
        {
            compositionRoot = new CompositionRoot();

            // Project files come from this assembly's embedded resources under rootNamespace +
            // ".app", so "SeldaVik.Player" reads from "SeldaVik.Player.app".
            var embeddedFileSystem = new EmbeddedFileSystem(Assembly.GetExecutingAssembly(), rootNamespace + ".app");

            project = compositionRoot.RootContainer.Resolve<Project>();
            var applicationContext = compositionRoot.RootContainer.Resolve<FlareApplicationContext>();
            var nodeLister = compositionRoot.RootContainer.Resolve<IGlobalNodeLister>();

            // The statics are set before the patch is created and the project loaded, so they are
            // already in place when loading builds nodes.
            EffectManager.Instance.EffectCache = compositionRoot.RootContainer.Resolve<SeldaVik.Core.DX11.Utils.IEffectCache>();
            TypeConverterRegistry.Registry = compositionRoot.RootContainer.Resolve<TypeConverterRegistry>();
            project.CreatePatch();
            // Made on the new root patch before loading, so each presentable node loaded is attached.
            var presenter = compositionRoot.RootContainer.Resolve<ApplicationPresenter>();

            string filename = "/root.flt";

            var loader = compositionRoot.RootContainer.Resolve<ProjectLoader>();
            loader.Load(embeddedFileSystem, filename);

            mainloop = new AppMainLoop(applicationContext, compositionRoot.RootContainer.Resolve<SeldaVik.Runtime.Timeliner.TimelineManagerBase>(), project.MainGraph, presenter);
        }

        public void Start(IFlareControlState window, Action<Form> prepareFormAction = null)
        {
                if (window == null)
                    window = project.MainGraph.RootPatch.FindFirstOfType<IFlareControlState>();

                    if (window != null)
                    {
                        IntPtr mwh = window.AttachedControl.ControlHandle;
                        var control = Control.FromHandle(mwh);

                        if (control is Form)
                        {
                            mainWindow = (Form)control;

                            mainWindow.FormBorderStyle = FormBorderStyle.None;
                            mainWindow.WindowState = FormWindowState.Maximized;

                            mainWindow.Cursor = null;

                            // The project's window is the show: closing it ends the show rather
                            // than hiding the window, as a render window does by default.
                            if (mainWindow is RenderWindowForm renderWindowForm)
                                renderWindowForm.HideOnClose = false;
                        }
                    }

                    // Also thrown when a control state exists but its control is not a Form.
                    if (mainWindow == null)
                        throw new InvalidOperationException("No main window found");

                    if (prepareFormAction != null)
                        prepareFormAction(mainWindow);

                    // Playback starts just before the first frame, while frame time counts from
                    // when the loop was constructed.
                    mainloop.StartTimeline();

                    // SharpDX calls ProcessFrame repeatedly on this thread until the form closes;
                    // false keeps Application.DoEvents out of message pumping.
                    RenderLoop.Run(this.mainWindow, ProcessFrame, false);
        }

        private void ProcessFrame()
        {
                mainloop.Begin();
                mainloop.Evaluate();
                mainloop.End();
            }

        public void Dispose()
        {
                // Once only: Mono raises Disposed on each Dispose, and its handler may call this.
                if (!mainWindow.IsDisposed) mainWindow.Dispose();
                // Disposing the root container also disposes the disposable components it created,
                // such as the singletons.
                this.compositionRoot.RootContainer.Dispose();
                Application.Exit();
            
        }
    }
}
