/*
 * Generic geometry generator node: a TPrim descriptor, registered with the container, holds the
 * shape's properties, and a TBuilder turns it into vertices and indices. Property changes set a
 * dirty flag, Update turns that flag into one RebuildRequested event, and listeners then call
 * Generate to pull the geometry.
 */
using System;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphGeneratorNode<TBuilder, TPrim> :
        ISceneGraphNodeInstance,
        IGeometryGenerator
        where TBuilder : IGeometryBuilder<TPrim>,new()
        where TPrim : PrimitiveDescriptorBase,new()
    {
         TBuilder builder;
         TPrim descriptor;
         /// <summary>
         /// Starts true, so the first Update raises RebuildRequested once.
         /// </summary>
         bool invalidate = true;
         event EventHandler toInvalidate;



        protected FeralTic.DX11.RenderContext RenderContext { get; private set; }
        protected FeralTic.DX11.RenderDevice RenderDevice { get; private set; }
        protected ISceneGraphNodeContainer Container { get; private set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<IGeometryGenerator>(this);
            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;
            // Descriptor and builder exist only after this call, so Generate and Dispose require
            // AssignContainer to have run first.
            descriptor = new TPrim();
            builder = new TBuilder();
            Container.RegisterProperties(descriptor);

            descriptor.PropertyChanged += new EventHandler(PropertyChanged);


        }

        void PropertyChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }
        
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (invalidate)
            {
                RequestRebuild();
                // Cleared even when no handler is attached, so that change produces no later
                // event.
                invalidate = false;
            }
        }


        private void RequestRebuild()
        {
            if (toInvalidate != null)
            {
                toInvalidate(this, new EventArgs());
            }
        }



        public void Generate(Action<SharpDX.Vector3, SharpDX.Vector3, SharpDX.Vector2> appendVertex, Action<SharpDX.Int3> appendIndex)
        {
            // Output goes straight to the caller's callbacks; nothing is cached here.
            builder.Construct(descriptor, appendVertex, appendIndex);
        }

        public void Dispose()
        {
            descriptor.PropertyChanged -= PropertyChanged;
        }





        public event EventHandler RebuildRequested
        {
            // The accessors forward to the private toInvalidate delegate that RequestRebuild
            // raises.
            add { toInvalidate += value; }
            remove { toInvalidate -= value; }
        }
    }
}
