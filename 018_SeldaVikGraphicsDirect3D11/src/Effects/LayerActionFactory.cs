/*
 * Turns an effect's shader variables into setter delegates by matching each variable's HLSL type
 * name and semantic against a fixed table. Both public methods walk the variables in index order
 * and keep only the delegates their private matcher returns, so a variable with no known type and
 * semantic pair produces nothing. Layer actions read camera values, view sizes, indices and view
 * pointers from a RenderLayerContext. Object actions also read a LayerRenderObject's world matrix,
 * geometry counts and bounds. Matching happens once, when the lists are built; each closure
 * captures its EffectVariable and recomputes the value every time it is invoked.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public static class LayerActionFactory {
        /// <summary>
        /// Returns one delegate per variable whose type and semantic name a layer-wide value, in
        /// variable index order; an effect with zero variables yields an empty list, never null.
        /// </summary>
        public static List<Action<RenderLayerContext>> ProcessLayerContextActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect) {
            var returnValue = new List<Action<RenderLayerContext>>();

            var varCount = effect.VariableCount;
            for (var i = 0; i < varCount; i++) {
                var action = TryGetLayerContextActions(effect.GetVariableByIndex(i));
                // A null result means no type and semantic pair matched, so that variable gets no
                // delegate.
                if (action != null)
                    returnValue.Add(action);
            }
            return returnValue;
        }

        /// <summary>
        /// Same walk as ProcessLayerContextActions, but each delegate also takes the object being
        /// drawn, so the values it sets can differ per LayerRenderObject.
        /// </summary>
        public static List<Action<RenderLayerContext, LayerRenderObject>> ProcessLayerContextObjectActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect) {
            var returnValue = new List<Action<RenderLayerContext, LayerRenderObject>>();

            var varCount = effect.VariableCount;
            for (var i = 0; i < varCount; i++) {
                var action = TryGetLayerObjectActions(effect.GetVariableByIndex(i));
                if (action != null)
                    returnValue.Add(action);
            }
            return returnValue;
        }

        #region parameter extra actions

        /// <summary>
        /// TypeName is checked first and Semantic second, both with exact, case-sensitive string
        /// equality; the first matching branch returns, and null means nothing matched. A semantic
        /// only matches under its listed type, so a float3 variable tagged VIEW gets no delegate.
        /// </summary>
        static Action<RenderLayerContext> TryGetLayerContextActions(EffectVariable effectVar) {
            if (effectVar.TypeName == "float4x4") {
                if (effectVar.Semantic == "VIEW") {
                    return layer => effectVar.TrySetMatrix(layer.Camera.ViewMatrix);
                }
                if (effectVar.Semantic == "PROJECTION") {
                    return layer => effectVar.TrySetMatrix(layer.Camera.ProjectionMatrix);
                }
                if (effectVar.Semantic == "VIEWPROJECTION") {
                    // SharpDX matrices follow the row-vector convention, so View * Projection
                    // applies the view transform first; the inverse and transpose variants below
                    // start from this same product.
                    return layer => effectVar.TrySetMatrix(layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix);
                }

                if (effectVar.Semantic == "VIEWINVERSE") {
                    // The inverse is recomputed on each call because the closure reads
                    // layer.Camera at invoke time, not at build time.
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(layer.Camera.ViewMatrix));
                }
                if (effectVar.Semantic == "PROJECTIONINVERSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(layer.Camera.ProjectionMatrix));
                }
                if (effectVar.Semantic == "VIEWPROJECTIONINVERSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix));
                }

                if (effectVar.Semantic == "VIEWTRANSPOSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Transpose(layer.Camera.ViewMatrix));
                }
                if (effectVar.Semantic == "PROJECTIONTRANSPOSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Transpose(layer.Camera.ProjectionMatrix));
                }
                if (effectVar.Semantic == "VIEWPROJECTIONTRANSPOSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Transpose(layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix));
                }

                if (effectVar.Semantic == "PROJECTIONINVERSETRANSPOSE") {
                    // Here the transpose is taken before the inverse; for an invertible matrix
                    // either order gives the same result.
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(layer.Camera.ProjectionMatrix)));
                }
                if (effectVar.Semantic == "VIEWINVERSETRANSPOSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(layer.Camera.ViewMatrix)));
                }
                if (effectVar.Semantic == "VIEWPROJECTIONINVERSETRANSPOSE") {
                    return layer => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix)));
                }
            }

            if (effectVar.TypeName == "float3") {
                if (effectVar.Semantic == "CAMERAPOSITION") {
                    return layer => effectVar.TrySetVector3(layer.Camera.Position);
                }
            }
            if (effectVar.TypeName == "float2") {
                if (effectVar.Semantic == "TARGETSIZE") {
                    // A 1920x1080 target gives (1920, 1080); a layer with no RenderView gives (1,
                    // 1).
                    return layer => effectVar.TrySetVector2(new Vector2(layer.RenderView?.Size.Width ?? 1F, layer.RenderView?.Size.Height ?? 1F));
                }
                if (effectVar.Semantic == "TEXTURESIZE") {
                    return layer => effectVar.TrySetVector2(new Vector2(layer.TextureWriteView?.Size.Width ?? 1F, layer.TextureWriteView?.Size.Height ?? 1F));
                }
                if (effectVar.Semantic == "INVTARGETSIZE") {
                    // Division binds tighter than ??, so a null view makes 1F / null evaluate to
                    // null and the fallback yields 1; a 1920-wide target gives 1/1920, about
                    // 0.00052.
                    return layer => effectVar.TrySetVector2(new Vector2(1F / layer.RenderView?.Size.Width ?? 1F, 1F / layer.RenderView?.Size.Height ?? 1F));
                }
                if (effectVar.Semantic == "INVTEXTURESIZE") {
                    return layer => effectVar.TrySetVector2(new Vector2(1F / layer.TextureWriteView?.Size.Width ?? 1F, 1F / layer.TextureWriteView?.Size.Height ?? 1F));
                }
            }
            if (effectVar.TypeName == "float") {
                if (effectVar.Semantic == "FIELDOFVIEW") {
                    return layer => effectVar.TrySetFloat(layer.Camera.FieldOfView);
                }
                if (effectVar.Semantic == "OPACITY") {
                    return layer => effectVar.TrySetFloat(layer.Opacity);
                }
                if (effectVar.Semantic == "NEARPLANE") {
                    return layer => effectVar.TrySetFloat(layer.Camera.NearPlane);
                }
                if (effectVar.Semantic == "FARPLANE") {
                    return layer => effectVar.TrySetFloat(layer.Camera.FarPlane);
                }
            }
            if (effectVar.TypeName == "int") {
                if (effectVar.Semantic == "FRAMEINDEX") {
                    return layer => effectVar.TrySetInt(layer.FrameIndex);
                }
                if (effectVar.Semantic == "RENDERSLICEINDEX") {
                    return layer => effectVar.TrySetInt(layer.RenderSliceIndex);
                }
            }
            // FRAMEINDEX and RENDERSLICEINDEX are accepted under both int and uint and are written
            // through TrySetInt either way.
            if (effectVar.TypeName == "uint") {
                if (effectVar.Semantic == "ELEMENTCOUNT") {
                    // A layer with no structured buffer view reports an element count of 0.
                    return layer => effectVar.TrySetInt(layer.StructuredBufferWriteView?.ElementCount ?? 0);
                }
                if (effectVar.Semantic == "FRAMEINDEX") {
                    return layer => effectVar.TrySetInt(layer.FrameIndex);
                }
                if (effectVar.Semantic == "RENDERSLICEINDEX") {
                    return layer => effectVar.TrySetInt(layer.RenderSliceIndex);
                }
            }

            if (effectVar.TypeName == "Texture2D") {
                if (effectVar.Semantic == "OPACITYMASKTEXTURE") {
                    // Shader resources are bound by the view's native pointer; a missing opacity
                    // mask or depth view passes IntPtr.Zero.
                    return layer => effectVar.TrySetShaderResource(layer.OpacityMask?.View.NativePointer ?? IntPtr.Zero);
                }
                if (effectVar.Semantic == "READONLYDEPTHTEXTURE") {
                    return layer => effectVar.TrySetShaderResource(layer.DepthReadView?.View.NativePointer ?? IntPtr.Zero);
                }
            }

            if (effectVar.TypeName == "RWTexture2D" && effectVar.Semantic == "WRITETEXTURE") {
                // Write targets are bound as unordered access views by native pointer, with
                // IntPtr.Zero when the layer lacks that view.
                return (layer => effectVar.TrySetUnorderedView(layer.TextureWriteView?.View.NativePointer ?? IntPtr.Zero));
            }
            if (effectVar.TypeName == "RWTexture3D" && effectVar.Semantic == "WRITEVOLUME") {
                return (layer => effectVar.TrySetUnorderedView(layer.VolumeWriteView?.View.NativePointer ?? IntPtr.Zero));
            }
            if (effectVar.TypeName == "RWByteAddressBuffer" && effectVar.Semantic == "WRITEBUFFER") {
                return (layer => effectVar.TrySetUnorderedView(layer.RawBufferWriteView?.View.NativePointer ?? IntPtr.Zero));
            }
            if (effectVar.TypeName == "RWStructuredBuffer") {
                if (effectVar.Semantic == "WRITEBUFFER") {
                    return (layer => effectVar.TrySetUnorderedView(layer.StructuredBufferWriteView?.View.NativePointer ?? IntPtr.Zero));
                }
                if (effectVar.Semantic == "WRITEBUFFER2") {
                    return (layer => effectVar.TrySetUnorderedView(layer.StructuredBufferWriteView2?.View.NativePointer ?? IntPtr.Zero));
                }
            }
            // An AppendStructuredBuffer tagged WRITEBUFFER binds the same view as the
            // RWStructuredBuffer WRITEBUFFER case above.
            if (effectVar.TypeName == "AppendStructuredBuffer" && effectVar.Semantic == "WRITEBUFFER") {
                return (layer => effectVar.TrySetUnorderedView(layer.StructuredBufferWriteView?.View.NativePointer ?? IntPtr.Zero));
            }
            return null;
        }

        /// <summary>
        /// Uses the same matching rules as TryGetLayerContextActions, but for values that depend on
        /// the object being drawn; anything unmatched returns null.
        /// </summary>
        static Action<RenderLayerContext, LayerRenderObject> TryGetLayerObjectActions(EffectVariable effectVar) {
            if (effectVar.TypeName == "int") {
                if (effectVar.Semantic == "VERTEXCOUNT") {
                    // The vertex count is read through the layer's GraphicsContext each time the
                    // delegate runs, not cached when it is built.
                    return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadVertexCountDebug(layer.GraphicsContext));
                }
                if (effectVar.Semantic == "INDEXCOUNT") {
                    return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadIndexCountDebug(layer.GraphicsContext));
                }
                if (effectVar.Semantic == "DRAWINDEX") {
                    return (layer, obj) => effectVar.TrySetInt(obj.Index);
                }
            }

            // uint variables get the same three semantics as int above, still written with
            // TrySetInt.
            if (effectVar.TypeName == "uint") {
                if (effectVar.Semantic == "VERTEXCOUNT") {
                    return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadVertexCountDebug(layer.GraphicsContext));
                }
                if (effectVar.Semantic == "INDEXCOUNT") {
                    return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadIndexCountDebug(layer.GraphicsContext));
                }
                if (effectVar.Semantic == "DRAWINDEX") {
                    return (layer, obj) => effectVar.TrySetInt(obj.Index);
                }
            }
            if (effectVar.TypeName == "float4x4") {
                if (effectVar.Semantic == "WORLD") {
                    return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix);
                }
                if (effectVar.Semantic == "WORLDTRANSPOSE") {
                    return (layer, obj) => effectVar.TrySetMatrix(Matrix.Transpose(obj.WorldMatrix));
                }
                if (effectVar.Semantic == "WORLDINVERSETRANSPOSE") {
                    // Inverts and then transposes the world matrix; for a pure uniform scale of 2,
                    // the result is a uniform scale of 0.5.
                    return (layer, obj) => effectVar.TrySetMatrix(Matrix.Transpose(Matrix.Invert(obj.WorldMatrix)));
                }
                if (effectVar.Semantic == "WORLDINVERSE") {
                    return (layer, obj) => effectVar.TrySetMatrix(Matrix.Invert(obj.WorldMatrix));
                }
                if (effectVar.Semantic == "WORLDVIEW") {
                    return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix * layer.Camera.ViewMatrix);
                }
                if (effectVar.Semantic == "WORLDVIEWINVERSE") {
                    return (layer, obj) => effectVar.TrySetMatrix(Matrix.Invert(obj.WorldMatrix * layer.Camera.ViewMatrix));
                }
                if (effectVar.Semantic == "WORLDVIEWPROJECTION") {
                    // The world transform is applied first, then view, then projection, following
                    // the row-vector multiplication order.
                    return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix * layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix);
                }

            }

            if (effectVar.TypeName == "float3") {
                if (effectVar.Semantic == "BOUNDINGCENTER") {
                    // Geometry without a bounding box gets Vector3.Zero for center, minimum,
                    // maximum and scale alike.
                    return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Center() ?? Vector3.Zero);
                }
                if (effectVar.Semantic == "BOUNDINGMIN") {
                    return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Minimum ?? Vector3.Zero);
                }
                if (effectVar.Semantic == "BOUNDINGMAX") {
                    return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Maximum ?? Vector3.Zero);
                }
                if (effectVar.Semantic == "BOUNDINGSCALE") {
                    // Scale is the box extent per axis: a Minimum of (-1, 0, -2) and a Maximum of
                    // (1, 4, 2) give (2, 4, 4).
                    return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox != null ? (obj.Geometry.BoundingBox.Value.Maximum - obj.Geometry.BoundingBox.Value.Minimum) : Vector3.Zero);
                }
            }
            return null;
        }

        #endregion
    }
}
