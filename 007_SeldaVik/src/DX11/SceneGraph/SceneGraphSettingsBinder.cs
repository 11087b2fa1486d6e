/*
 * Looks up an effect's camera, render target and world variables by semantic once, keeping each
 * only if its declared HLSL type matches, and later writes the current scene settings into them.
 * ApplyGlobals sets per-view values: time, camera matrices and their inverses, clip planes and
 * target size. ApplyWorld sets the per-object world matrix and its products with the camera
 * matrices. A variable the effect lacks, or declares with another type, stays null and is skipped
 * by the null-conditional calls.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphSettingsBinder
    {
        EffectScalarVariable time;

        EffectMatrixVariable view;
        EffectMatrixVariable projection;
        EffectMatrixVariable viewProjection;
        EffectMatrixVariable viewInverse;
        EffectMatrixVariable projectionInverse;
        EffectMatrixVariable viewProjectionInverse;

        EffectVectorVariable cameraPositionVariable;
        EffectScalarVariable nearPlaneVariable;
        EffectScalarVariable farPlaneVariable;

        EffectVectorVariable targetSize;
        EffectVectorVariable targetSizeInverse;
        EffectVectorVariable targetSizeAndInv;


        EffectShaderResourceVariable environmentMapTexture;
        EffectShaderResourceVariable irradianceMapTexture;

        EffectMatrixVariable world;
        EffectMatrixVariable worldInverseTranspose;
        EffectMatrixVariable worldView;
        EffectMatrixVariable worldViewProjection;


        public SceneGraphSettingsBinder(EffectInstance e)
        {
            time = ForceType(e.GetVariableBySemantic("TIME").AsScalar(), "float");
            view = ForceType(e.GetVariableBySemantic("VIEW").AsMatrix(), "float4x4");
            projection = ForceType(e.GetVariableBySemantic("PROJECTION").AsMatrix(), "float4x4");
            viewProjection = ForceType(e.GetVariableBySemantic("VIEWPROJECTION").AsMatrix(), "float4x4");
            cameraPositionVariable = ForceType(e.GetVariableBySemantic("CAMERAPOSITION").AsVector(), "float3");
            viewInverse = ForceType(e.GetVariableBySemantic("VIEWINVERSE").AsMatrix(), "float4x4");
            projectionInverse = ForceType(e.GetVariableBySemantic("PROJECTIONINVERSE").AsMatrix(), "float4x4");
            viewProjectionInverse = ForceType(e.GetVariableBySemantic("VIEWPROJECTIONINVERSE").AsMatrix(), "float4x4");
            nearPlaneVariable = ForceType(e.GetVariableBySemantic("NEARPLANE").AsScalar(), "float");
            farPlaneVariable = ForceType(e.GetVariableBySemantic("FARPLANE").AsScalar(), "float");
            targetSize = ForceType(e.GetVariableBySemantic("TARGETSIZE").AsVector(), "float2");
            targetSizeInverse = ForceType(e.GetVariableBySemantic("INVTARGETSIZE").AsVector(), "float2");
            // TARGETSIZE is fetched twice. Declared as float2 it binds targetSize, declared as
            // float4 it binds targetSizeAndInv, and ForceType leaves the other field null.
            targetSizeAndInv = ForceType(e.GetVariableBySemantic("TARGETSIZE").AsVector(), "float4");

            world = ForceType(e.GetVariableBySemantic("WORLD").AsMatrix(), "float4x4");
            worldInverseTranspose = ForceType(e.GetVariableBySemantic("WORLDINVERSETRANSPOSE").AsMatrix(), "float4x4");
            worldView = ForceType(e.GetVariableBySemantic("WORLDVIEW").AsMatrix(), "float4x4");
            worldViewProjection = ForceType(e.GetVariableBySemantic("WORLDVIEWPROJECTION").AsMatrix(), "float4x4");

            environmentMapTexture = ForceType(e.GetVariableBySemantic("ENVIRONMENTMAPTEXTURE").AsShaderResource(), "TextureCube");
            irradianceMapTexture = ForceType(e.GetVariableBySemantic("IRRADIANCEMAPTEXTURE").AsShaderResource(), "TextureCube");


        }

        /// <summary>
        /// Called with the active camera. The inverses are computed here on every call and are not
        /// taken from the camera.
        /// </summary>
        public void ApplyGlobals(SceneGraphSettings settings)
        {
            var cs = settings.ActiveCamera;
            time?.Set(settings.CurrentTime);
            view?.SetMatrix(cs.View);
            projection?.SetMatrix(cs.Projection);
            viewProjection?.SetMatrix(cs.ViewProjection);
            cameraPositionVariable?.Set(cs.Position);
            nearPlaneVariable?.Set(cs.Near);
            farPlaneVariable?.Set(cs.Far);
            viewInverse?.SetMatrix(Matrix.Invert(cs.View));
            projectionInverse?.SetMatrix(Matrix.Invert(cs.Projection));
            viewProjectionInverse?.SetMatrix(Matrix.Invert(cs.ViewProjection));
            targetSize?.Set(new Vector2(settings.TargetWidth, settings.TargetHeight));
            // A 1920x1080 target gives (1/1920, 1/1080), about (0.00052, 0.00093). A zero width
            // gives infinity, because float division does not throw.
            targetSizeInverse?.Set(new Vector2(1f / settings.TargetWidth, 1f / settings.TargetHeight));
            // The float4 form packs size and inverse together, so 1920x1080 gives (1920, 1080,
            // 0.00052, 0.00093).
            targetSizeAndInv?.Set(new Vector4(settings.TargetWidth, settings.TargetHeight, 1f / settings.TargetWidth, 1f / settings.TargetHeight));
        }

        public void ApplyWorld(SceneGraphSettings settings)
        {
            var cs = settings.ActiveCamera;

            world?.SetMatrix(settings.World);
            // Products are formed as World * View and World * ViewProjection, the row-vector order
            // of SharpDX matrices, so world space is applied first.
            worldView?.SetMatrix(settings.World * cs.View);
            worldViewProjection?.SetMatrix(settings.World * cs.ViewProjection);
            // Writing the inverted world matrix transposed uploads its inverse transpose, the form
            // commonly used to transform normals.
            worldInverseTranspose?.SetMatrixTranspose(Matrix.Invert(settings.World));
        }

        /// <summary>
        /// Returns the variable only when it is non-null and its type name equals the expected one.
        /// For example, a TIME variable declared as int yields null, so time is never set for that
        /// effect.
        /// </summary>
        T ForceType<T>(T variable, string type) where T:EffectVariable
        {
            if (variable != null)
            {
                if (variable.TypeInfo.Description.TypeName == type)
                {
                    return variable;
                }
                return null;
            }
            return null;
        }
    }
}
