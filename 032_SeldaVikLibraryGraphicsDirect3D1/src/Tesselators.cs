/*
 * Supplies tessellation settings and callbacks for consumers of a Tesselator. Tesselator is a
 * plain holder of flags and three actions. Tesselators owns one instance and points its actions at
 * its private methods in the constructor. Flat overwrites the settings and returns that same
 * instance. SetupAction binds the factor buffer to the hull and domain stages and the displacement
 * map and a linear-wrap sampler to the domain stage. RenderAction uploads the current factors, and
 * TearDownAction detaches the domain texture.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core.Maths;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Data holder with public fields; it does nothing itself, and its actions are filled in by
    /// Tesselators.
    /// </summary>
    public class Tesselator
    {
        public bool Enabled;
        public PrimitiveTopology Topology;
        public TesselationMode TesselationMode;
        public PipelineState pipelineState;
        /// <summary>
        /// Invoked with the graphics context; Tesselators sets these three actions to its Setup,
        /// TearDown and Apply methods.
        /// </summary>
        public Action<Direct3D11GraphicsContext> SetupAction;
        public Action<Direct3D11GraphicsContext> TearDownAction;
        public Action<Direct3D11GraphicsContext, Int32> RenderAction;
        public Tesselator() { }
    }


    [ServiceImporter]
    public class Tesselators: IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private float tesselationFactors;
        private float mipLevels;
        private float scale;
        private DynamicConstantBuffer materialBuffer;
        private Texture2dReadView displacementMapTexture;
        /// <summary>
        /// One instance for the lifetime of this object, returned by every Flat call, so all
        /// holders see the latest settings.
        /// </summary>
        private Tesselator tesselator=new Tesselator();


        public Tesselators(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            // Sized for cbFactors, the struct written by Apply.
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFactors>();
            tesselator.SetupAction = Setup;
            tesselator.TearDownAction = TearDown;
            tesselator.RenderAction = Apply;

        }
        [Metadata("flt.library.graphics.direct3d11.forward.tesselator",
            "Tesselator",
            "Direct3D11",
            SubCategory = "",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public Tesselator Flat([Default(TesselationMode.Flat)] TesselationMode tesselationMode, float tesselationFactor=1f ,float mipLevel=0.1f, float scale=1f, 
            [Order(5)]Texture2dReadView displacementMapTexture=null, 
            [Order(6)]bool enabled=true)
        {
            // Only Enabled and TesselationMode are set on the shared Tesselator; the numeric
            // settings stay in fields until Apply uploads them.
            tesselator.Enabled = enabled;
            tesselator.TesselationMode = tesselationMode;
            this.displacementMapTexture = displacementMapTexture;
            tesselationFactors = tesselationFactor;
            mipLevels = mipLevel;
            this.scale = scale;
            return tesselator;
        }

        void Setup(Direct3D11GraphicsContext context)
        {
            // The factor buffer is bound to hull and domain slot 0; the texture and sampler use
            // domain slot 0.
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);
            context.ResourceBindings.AttachTextureReadView(displacementMapTexture, 0, ResourceBindingStageFlags.Domain);
            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Domain);
        }

        void TearDown(Direct3D11GraphicsContext context)
        {
            // Only the domain texture slot is detached; the constant buffer and sampler bindings
            // are left as they are.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Domain);
        }

        /// <summary>
        /// Sequential layout keeps the declared field order: 16 bytes of factors followed by two
        /// 4-byte floats, 24 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct cbFactors
        {
            public Vector4 tesselFactors;

            public float heightMapMipLevel;
            public float heightScale;
        }


        void Apply(Direct3D11GraphicsContext context, int slice)
        {
            cbFactors constBuffer = new cbFactors();

            // One factor is copied to all four components, e.g. tesselationFactor 3 gives (3, 3,
            // 3, 3).
            constBuffer.tesselFactors.X = tesselationFactors;
            constBuffer.tesselFactors.Y = constBuffer.tesselFactors.X;
            constBuffer.tesselFactors.Z = constBuffer.tesselFactors.X;
            constBuffer.tesselFactors.W = constBuffer.tesselFactors.X;
            constBuffer.heightMapMipLevel = mipLevels;
            constBuffer.heightScale = scale ;
            // The buffer is rewritten on every call, so values from the latest Flat take effect on
            // the next render.
            context.WriteConstantBuffer<cbFactors>(materialBuffer, ref constBuffer);

        }

        public void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if(materialBuffer!=null)
            {
                materialBuffer.Dispose();
                materialBuffer = null;
            }
        }
    }
}
