/*
 * Fluent configuration helpers for a GeometryEffectWithAttachments: each method forwards to the
 * effect or to StsticEffectAttachmentExtentions, then returns the same effect, so calls can be
 * chained in one expression. The two resource methods first switch the effect into optional or
 * required resource mode. They then install a pass selector built on the effect's ShaderInstance,
 * so the mode and the selector are always set together. The render-task methods hand callbacks to
 * the effect. The Attach overloads bind node parameters of six value types to variables on that
 * same ShaderInstance, either by name or by semantic.
 */
using System;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;

using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;
using Effect = FeralTic.DX11.DX11Effect;

namespace SeldaVik.Core.DX11
{
    public static class GeometryEffectWithAttachmentsExtension
    {
        /// <summary>
        /// Adds a shader selector that chooses between a solid technique ("RenderSolid" by default) and a textured technique
        /// ("RenderTextured" by default). Optionally the name of the texture variable in the shader can be specified.
        /// </summary>
        public static GeometryEffectWithAttachments WithOptionalResource(this GeometryEffectWithAttachments geometryEffect , string solidTechniqueName = "RenderSolid" , string texturedTechniqueName = "RenderTextured" ,  string textureVariableName = "InputTexture")
        {
            // The resource mode is set before the selector is built. With no arguments, the
            // selector gets RenderSolid and RenderTextured as its two techniques and looks up the
            // texture under InputTexture.
            geometryEffect.ActivateOptionalResource();

            geometryEffect.SetPassSelector(new SolidOrTexturedShaderSelector(geometryEffect.ShaderInstance,solidTechniqueName , texturedTechniqueName , textureVariableName));
            return geometryEffect;
        }

        /// <summary>
        /// Counterpart of WithOptionalResource: it activates required resource mode and installs a
        /// RequiredTextureShaderPassSelector, which receives only the texture variable name and no
        /// technique names.
        /// </summary>
        public static GeometryEffectWithAttachments WithRequiredResource(this GeometryEffectWithAttachments geometryEffect,  string textureVariableName = "InputTexture")
        {
            geometryEffect.ActivateRequiredResource();

            geometryEffect.SetPassSelector(new RequiredTextureShaderPassSelector(geometryEffect.ShaderInstance , textureVariableName));
            return geometryEffect;
        }

        /// <summary>
        /// Adds an action that will be executed prior to rendering this node.
        /// </summary>
        public static GeometryEffectWithAttachments WithPreRenderTask(this GeometryEffectWithAttachments geometryEffect , Action<SceneGraphSettings> preRenderTask)
        {
            geometryEffect.SetPreRenderAction(preRenderTask);
            return geometryEffect;
        }

        /// <summary>
        /// Adds an action that will be executed after rendering this node.
        /// </summary>
        public static GeometryEffectWithAttachments WithPostRenderTask(this GeometryEffectWithAttachments geometryEffect , Action<SceneGraphSettings> postRenderTask)
        {
            geometryEffect.SetPostRenderAction(postRenderTask);
            return geometryEffect;
        }

        /// <summary>
        /// Equivalent to WithPreRenderTask followed by WithPostRenderTask: the pre action is set
        /// first, then the post action, and each is passed straight to the effect.
        /// </summary>
        public static GeometryEffectWithAttachments WithPrePostRenderTask(this GeometryEffectWithAttachments geometryEffect, Action<SceneGraphSettings> preRenderTask , Action<SceneGraphSettings> postRenderTask)
        {
            geometryEffect.SetPreRenderAction(preRenderTask);
            geometryEffect.SetPostRenderAction(postRenderTask);
            return geometryEffect;
        }

        /// <summary>
        /// The Attach overloads come in Named and Semantic pairs for Color4, float, Vector2,
        /// Vector3, Vector4 and int. Both methods of a pair pass variableName unchanged together
        /// with the effect's ShaderInstance, the same instance the pass selectors are built on.
        /// </summary>
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Color4> parameter, string variableName)
        {
            // Any value the helper returns is discarded; the effect is returned for chaining
            // whatever the attachment does.
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        /// <summary>
        /// The Semantic variant hands the string to CreateSemanticAttachement instead of
        /// CreateNamedAttachement; how the string is matched against the shader is left to that
        /// helper.
        /// </summary>
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Color4> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<float> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<float> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector2> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector2> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector3> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector3> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector4> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<Vector4> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachNamed(this GeometryEffectWithAttachments geometryEffect, INodeParameter<int> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateNamedAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
        public static GeometryEffectWithAttachments AttachSemantic(this GeometryEffectWithAttachments geometryEffect, INodeParameter<int> parameter, string variableName)
        {
            StsticEffectAttachmentExtentions.CreateSemanticAttachement(parameter, geometryEffect.ShaderInstance, variableName);
            return geometryEffect;
        }
    }
}
