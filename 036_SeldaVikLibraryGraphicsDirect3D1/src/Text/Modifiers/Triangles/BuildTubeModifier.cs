/*
 * Turns triangle geometry into tubes on the GPU with a compute shader run through a
 * FaceModifierWithParents instance. This() only records the node inputs: the radius, squared
 * edge-length limits and generation offset go into a settings struct, and the resolution and face
 * flag are kept in fields. It returns Apply as the modifier delegate. Each time Apply is invoked,
 * it uploads the struct to a constant buffer, picks one of three shader variants and hands that
 * shader to the modifier instance.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.IO;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles;

[ServiceImporter]
public class BuildTubeModifier: IDisposable
{
    /// <summary>
    /// Chooses which compiled shader variant Apply uses (CS3, CS4 or CS6).
    /// </summary>
    public enum Res
    {
        Three,
        Four,
        Six
    }

    /// <summary>
    /// Uploaded as one block to cbSettings on every Apply, so its field order and field types set
    /// the constant buffer layout the shader reads.
    /// </summary>
    struct settings
    {
        public float Radius;
        /// <summary>
        /// Both limits are stored squared, so the comparison in the shader can skip a square root.
        /// </summary>
        public float MinEdgeLengthSq;
        public float MaxEdgeLengthSq;
        public int GenerationStart;
    }

    readonly Direct3D11GraphicsDevice graphicsDevice;
    FaceModifierWithParents modifierInstance;
    BuildTubeShaders shaders;
    DynamicConstantBuffer cbSettings;
    /// <summary>
    /// Holds the latest values from This() until the next Apply uploads them.
    /// </summary>
    settings setting;
    bool preserveFace;
    private Res res;

    
    public BuildTubeModifier(Direct3D11GraphicsDevice graphicsDevice) {
        
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        this.graphicsDevice = graphicsDevice;

        // The shader collection comes from the device factory and goes back to that factory in
        // Dispose.
        shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildTubeShaders>();
        cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
        modifierInstance = new FaceModifierWithParents(graphicsDevice);
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.buildtube", "BuildTube", "Direct3D11",
    SubCategory = "Modifiers.Triangles",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public GeometryModifierDelegate This(
        [Default(true)]
        bool enabled,
        [Default(0.01f)]
        float radius,
        Res res,
        float minEdgeLength,
        [Default(1.0f)]
        float maxEdgeLength,
        bool preserveFace,
        int generationOffset,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Enabled = enabled;
        modifierInstance.parentModifiers = parentModifiers;
        this.preserveFace = preserveFace;
        this.res = res;
        setting.Radius = radius;
        // Squaring loses the sign: maxEdgeLength 0.5 gives 0.25, and so does -0.5.
        setting.MaxEdgeLengthSq = maxEdgeLength * maxEdgeLength;
        setting.MinEdgeLengthSq = minEdgeLength * minEdgeLength;
        setting.GenerationStart = generationOffset;

        return Apply;
    }

    void Apply(GeometryModifierContext modifierContext)
    {
       
       // The buffer is rewritten and bound to compute slot 0 on every invocation, so the shader
       // always sees the values from the most recent This() call.
       modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
       modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

       // CS3 is the fallback, so Res.Three and any enum value other than Four or Six both run the
       // three-variant shader.
       ComputeShaderResource shader = shaders.CS3(preserveFace);

       if(res == Res.Four) {
           shader = shaders.CS4(preserveFace);
       }

       if(res == Res.Six) {
           shader = shaders.CS6(preserveFace);
       }

       // The modifier instance receives the shader and the bound settings together, so the
       // constant buffer must already be attached before this call.
       modifierInstance.Apply(modifierContext, shader);
    }

    public void Dispose()
    {
        graphicsDevice.ShaderCollectionFactory.Release(shaders);
        Core.Utilities.SafeDispose(ref cbSettings);
    }
}
