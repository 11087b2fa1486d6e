/*
 * Provides a quad modifier that runs one of the BuildTubeShadersQuad compute shaders, chosen by
 * resolution. This stores its parameters in a settings struct and the instance fields, then
 * returns Apply as the delegate. When the modifier runs, Apply uploads the settings to constant
 * buffer slot 0 and passes the selected shader to a FaceModifierWithParents, which holds the
 * enabled flag and parent modifiers. Values are captured when This is called and read when Apply
 * runs.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class BuildTubeModifierQuad : IDisposable
    {
        /// <summary>
        /// Uploaded whole as a compute constant buffer, so its field order and types define the
        /// layout the shader reads.
        /// </summary>
        private struct settings
        {
            public float Radius;

            /// <summary>
            /// Edge limits are stored squared; for example, maxEdgeLength 1 gives 1 and
            /// minEdgeLength 0.1 gives 0.01.
            /// </summary>
            public float MinEdgeLengthSq;
            public float MaxEdgeLengthSq;

            public int GenerationStart;
        }

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private FaceModifierWithParents modifierInstance;
        private readonly BuildTubeShadersQuad shaders;

        private DynamicConstantBuffer cbSettings;
        private settings setting;
        private bool preserveFace;
        /// <summary>
        /// Selects which shader variant Apply uses.
        /// </summary>
        private Res res;

        public enum Res { Three, Four, Six }

        public BuildTubeModifierQuad(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildTubeShadersQuad>(SchaderCollectionStorage.PreferShared);
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [MetadataAttribute("flt.library.graphics.direct3d11.gpugeometry.buildtube.quad", "BuildTube", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "daldetro", Help="")]
        [OperatorAttribute(false)]
        public GeometryModifierDelegate This([DefaultAttribute(true)] bool enabled, [Default(0.01f)] float radius, Res res, float minEdgeLength, [Default(1f)] float maxEdgeLength, bool preserveFace, int generationOffset, Spread<GeometryModifierDelegate> parentModifiers)
        {
            // Enabled state and parents go to the shared modifier instance, which applies them
            // when it runs.
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            this.preserveFace = preserveFace;

            this.res = res;

            this.setting.Radius = radius;


            this.setting.MaxEdgeLengthSq = maxEdgeLength * maxEdgeLength;
            this.setting.MinEdgeLengthSq = minEdgeLength * minEdgeLength;

            this.setting.GenerationStart = generationOffset;

            // The returned method reads the fields when it runs, so a later This call changes what
            // delegates already handed out will do.
            return Apply;
        }

        void Apply(GeometryModifierContext modifierContext)
        {
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

            // CS3 is the default, and Four and Six override it, so any other Res value uses the
            // three-sided variant.
            var cs = shaders.CS3(preserveFace);
            if (res == Res.Four)
                cs = shaders.CS4(preserveFace);
            if (res == Res.Six)
                cs = shaders.CS6(preserveFace);
            
            // The instance performs the dispatch with the chosen shader while the settings buffer
            // is still bound.
            modifierInstance.Apply(modifierContext, cs);
        }



        /// <summary>
        /// Returns the shared shaders to the factory and frees the settings constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref cbSettings);
        }
    }
}
