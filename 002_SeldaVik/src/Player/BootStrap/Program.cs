/*
 * Boots the player and runs its frame loop. The constructor builds the Autofac composition root,
 * shows the splash window, resolves the graphics device and project services, installs the global
 * type converter registry, creates an empty patch and loads root.flt from resources embedded in
 * this assembly. Start evaluates the root patch once, flushes pending GPU commands and then hands
 * control to a render loop that calls ProcessFrame until the window closes.
 */
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using Autofac;
using SeldaVik.API;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.IO;
using SeldaVik.Core.Input;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Multimedia;
using SeldaVik.Player.BootStrap.Misc;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Timeliner;
using SharpDX.Windows;
using Rectangle = System.Drawing.Rectangle;

namespace SeldaVik.Player.BootStrap
{
    #region AppStarter

    public class FlareApplicationStarter : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Project project;
        CompositionRoot compositionRoot;
        private IFlareContext flareContext;

        FormWithSplashScreen mainWindow;
        private AppMainLoop mainloop;

        public FlareApplicationStarter(string rootNamespace)
        {
            compositionRoot = new CompositionRoot();
            mainWindow = this.compositionRoot.RootContainer.Resolve<FormWithSplashScreen>();

            mainWindow.ShowSplash();

            graphicsDevice = this.compositionRoot.RootContainer.Resolve<Direct3D11GraphicsDevice>();

            // Resources are looked up under rootNamespace + ".app"; for example, "SeldaVik.Player"
            // gives "SeldaVik.Player.app".
            IFileSystem embeddedFileSystem = new EmbeddedFileSystem(Assembly.GetExecutingAssembly(), rootNamespace + ".app");

            project = this.compositionRoot.RootContainer.Resolve<Project>();
            // Resolved as FlareApplicationContext and later cast back with as; the Autofac
            // registration makes it the same object that IFlareContext resolves to.
            flareContext = this.compositionRoot.RootContainer.Resolve<FlareApplicationContext>();
            var globalNodeLister = this.compositionRoot.RootContainer.Resolve<IGlobalNodeLister>();
            // Set on the static registry before the project is loaded.
            TypeConverterRegistry.Registry = this.compositionRoot.RootContainer.Resolve<TypeConverterRegistry>();
            project.CreatePatch();
            string text = "root.flt";

            var loader = this.compositionRoot.RootContainer.Resolve<ProjectLoader>();
            loader.Load(embeddedFileSystem, text);

            mainloop = new AppMainLoop(flareContext as FlareApplicationContext,
                this.compositionRoot.RootContainer.Resolve<TimelineManagerBase>(), project.MainGraph);
        }

        public void Start(IFlareControlState window, Action<Form> prepareFormAction = null)
        {
            if (prepareFormAction != null)
                prepareFormAction(mainWindow.form);

            var root = (RootPatch)project.MainGraph.RootPatch;
            // Forces one full evaluation of the root patch and submits the recorded commands
            // before the timeline starts.
            root.Evaluator.EvaluateForced(flareContext);
            graphicsDevice.GraphicsContext.FlushCommandList();

            GC.Collect();

            mainloop.StartTimeline();
            // RenderLoop.Run blocks, calling ProcessFrame repeatedly until the form is closed.
            RenderLoop.Run(mainWindow.form, ProcessFrame);
        }

        void ProcessFrame()
        {
            mainloop.Begin();
            mainloop.Evaluate();
            mainWindow.swapchain.Present(true);
            mainloop.End();
        }

        public void Dispose()
        {
            // The window is disposed before the container it was resolved from, and then the
            // WinForms application is asked to exit.
            this.mainWindow.Dispose();
            this.compositionRoot.RootContainer.Dispose();
            Application.Exit();
        }
    }

    #endregion
}
