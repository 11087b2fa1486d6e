/*
 * Cuts geometry against a plane using its own compute shader collection and a face modifier,
 * without a shader host. This stores the title, the enabled flag and the parent modifiers on the
 * modifier and records the plane and invert flag in a settings struct. It then returns the private
 * Apply method as the delegate. When that delegate is invoked, Apply uploads the struct to a
 * constant buffer on compute slot 0 and passes the collection's compute shader to the modifier, so
 * the values from the last call to This are used.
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
    public class SlicePlaneModifier : IDisposable
    {
        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private FaceModifierWithParents modifierInstance;

        /// <summary>
        /// Obtained from the device's shader collection factory, so Dispose gives it back to that
        /// same factory rather than disposing it.
        /// </summary>
        private SlicePlaneShaders shaders;

        private DynamicConstantBuffer cbSettings;
        /// <summary>
        /// Filled by This and written to the buffer on each Apply; this is the only copy of the
        /// values.
        /// </summary>
        private settings setting;
        #endregion

        #region Constructor
        public SlicePlaneModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SlicePlaneShaders>();
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            this.modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.spiceplane", "SlicePlane", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This(
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(0f)]Plane plane
            , bool Invert

            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            // For example, Invert true stores -1 and Invert false stores 1, which flips which side
            // of the plane is selected.
            setting.SignMultiply = Invert ? -1f: 1f;

            return Apply;
        }

        private void Apply(GeometryModifierContext modifierContext)
        {
            // The buffer is written and bound before the shader is handed to the modifier, so the
            // dispatch reads this call's values at slot 0.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

            modifierInstance.Apply(modifierContext, shaders.CS());
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // The shader collection goes back to the factory it came from, and the constant buffer
            // is disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref cbSettings);
        }
        #endregion

        #region Structs
        /// <summary>
        /// Plane takes the first sixteen bytes (the normal's three floats and the distance),
        /// followed by one float and two ints; this order is the buffer layout.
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
