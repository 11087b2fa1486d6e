/*
 * Configures a GPU face modifier that builds tubes and runs it as one step in a modifier chain.
 * The node call stores its inputs in two places. The enable flag and parent modifiers go straight
 * into the shared FaceModifierWithParents, while radius, edge limits and generation offset go into
 * a settings struct. The returned delegate is Apply, which uploads that struct to a constant
 * buffer, binds it to compute slot 0, then has the modifier instance run the compute shader chosen
 * by preserveFace.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class BuildTubeModifier : IDisposable
    {
        private readonly FaceModifierWithParents modifierInstance;
        private readonly BuildTubeShaders shaders;
        private DynamicConstantBuffer cbSettings;
        /// <summary>
        /// Four 4-byte fields make 16 bytes, one constant-buffer register, and this layout is what
        /// gets written to cbSettings, so adding or reordering fields changes what slot 0 holds.
        /// </summary>
        private struct settings { public float Radius; public float MinEdgeLengthSq; public float MaxEdgeLengthSq; public int GenerationStart; }
        private settings setting;

        private bool preserveFace;

        public BuildTubeModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler
            )
        {

            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            shaders = BuildTubeShaders.Create(graphicsDevice);
            cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            
            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.buildtube",
            "BuildTube",
            "Direct3D11",
            SubCategory = "Modifiers",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(0.01f)] float radius,
            float minEdgeLength,
            [Default(1f)] float maxEdgeLength,
            bool preserveFace,
            int generationOffset,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            
            this.preserveFace = preserveFace;

            setting.Radius = radius;
            // Edge limits are stored squared: maxEdgeLength 1 gives 1 and minEdgeLength 0.1 gives
            // 0.01, and a negative input squares to the same positive value.
            setting.MaxEdgeLengthSq = maxEdgeLength * maxEdgeLength;
            setting.MinEdgeLengthSq = minEdgeLength * minEdgeLength;
            setting.GenerationStart = generationOffset;
            
            // Apply is bound to this instance and reads setting and preserveFace only when
            // invoked, so a later This call changes what an earlier returned delegate uploads.
            return Apply;
        }

        private void Apply(GeometryModifierContext modifierContext)
        {
            // The buffer is written and attached before modifierInstance.Apply runs, so the shader
            // sees the current settings instead of whatever slot 0 last held.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.CS);

            modifierInstance.Apply(modifierContext, shaders.CS(preserveFace));
        }

        public void Dispose()
        {
            // Releases the constant buffer created in the constructor.
            SeldaVik.Core.Utilities.SafeDispose(ref cbSettings);
        }

    }
}
