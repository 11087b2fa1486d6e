/*
 * Splits geometry by a plane and updates a per-face generation count using its own compute shader
 * collection and a face modifier. This stores the common inputs on the modifier. It then fills a
 * settings struct with the plane, the invert sign and the generation increments for faces that
 * pass and faces that fail, keeps the reset flag, and returns the private Apply method. When Apply
 * runs, it uploads the struct to compute slot 0, picks the shader variant that matches the reset
 * flag, and runs it through the modifier.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    [ServiceImporter]
    public class SplitPlaneModifier : IDisposable
    {
        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private FaceModifierWithParents modifierInstance;

        /// <summary>
        /// Taken from the device's shader collection factory and returned to that factory in
        /// Dispose.
        /// </summary>
        private SplitPlaneShaders shaders;

        private DynamicConstantBuffer cbSettings;
        private settings setting;
        /// <summary>
        /// Stored by This and used by Apply to choose between the two compute shader variants.
        /// </summary>
        private bool resetGeneration;
        #endregion

        #region Constructor
        public SplitPlaneModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplitPlaneShaders>();
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            this.modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.splitplane", "SplitPlane", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This(
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(0f)]Plane plane
            , bool Invert
            , bool ResetGeneration
            , int GenerationPass
            , [Default(1)]int GenerationFail

            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            // The invert flag becomes a sign: -1 when set, 1 otherwise.
            setting.SignMultiply = Invert ? -1f : 1f;
            setting.GenerationIncrementPositive = GenerationPass;
            // With the defaults, GenerationPass 0 and GenerationFail 1, faces that pass keep their
            // generation value and faces that fail gain one.
            setting.GenerationIncrementNegative = GenerationFail;

            resetGeneration = ResetGeneration;
            return Apply;
        }

        private void Apply(GeometryModifierContext modifierContext)
        {
            // The settings are written and bound at compute slot 0 before the shader is handed to
            // the modifier, so the dispatch sees this call's values.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

            // The shader is chosen at each Apply call, so toggling ResetGeneration takes effect on
            // the next run without rebuilding anything.
            modifierInstance.Apply(modifierContext, shaders.CS(resetGeneration));
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // The shader collection goes back to its factory, and the constant buffer is disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref cbSettings);
        }
        #endregion

        #region Structs
        /// <summary>
        /// Plane takes the first sixteen bytes, followed by the sign float and the two generation
        /// increments as ints; this order is the buffer layout.
        /// </summary>
        struct settings
        {
            public Plane planeEquation;
            public float SignMultiply;
            public int GenerationIncrementPositive;
            public int GenerationIncrementNegative;
        };
        #endregion
    }
}
