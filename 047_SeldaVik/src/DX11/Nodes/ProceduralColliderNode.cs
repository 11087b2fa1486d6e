/*
 * Signed-distance-field particle collider whose field is supplied as a sub-shader patched into a
 * template effect. AssignContainer binds the node as its own collider interface, creates Enabled,
 * Field Normals and Restitution, and initializes a SubShaderHost whose ShaderCompiled event stores
 * the effect instance and rebuilds the shader binders. Apply runs that effect against the collider
 * context. The IBinarySerializable members save the compiled bytecode and, in embedded mode,
 * rebind a shader from saved bytes.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.Runtime;
using System;


namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "ProceduralCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.procfield")]
    public class ProceduralColliderNode : ISceneGraphNodeInstance, IParticleColliderObject, SeldaVik.Core.IBinarySerializable
    {
        ParticleEffectBinderCache particleBinder;
        ParticleColliderContext.ColliderShaderBinder colliderBinder;

        private SeldaVik.API.DX11.ISceneGraphNodeContainer container;
        private SeldaVik.API.INodeParameter<bool> enabled;
        private SeldaVik.API.INodeParameter<bool> fieldnormals;
        private SeldaVik.API.INodeParameter<float> restitution;

        /// <summary>
        /// Null until the first compile; Apply and Dispose both check for that.
        /// </summary>
        private FeralTic.DX11.EffectInstance shader = null;

        private Patches.DX11.SubShaderHost subShaderHost = new Patches.DX11.SubShaderHost();

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;


            this.container.BindInterface<IParticleColliderObject>(this);
            this.enabled = this.container.PresetEnabledToggle(true);
            this.fieldnormals = container.CreateParameter<bool>("Field Normals", true);
            this.restitution = this.container.CreateParameter<float>("Restitution", 1.0f);

            subShaderHost.Initialize(container, "particles.compute.colliders.ProceduralCollider", "DistanceField_Template.fx", "field", false);

            subShaderHost.ShaderCompiled += subShaderHost_ShaderCompiled;
        }

        /// <summary>
        /// The binders are built from this instance, so each recompile replaces them along with the
        /// shader.
        /// </summary>
        void subShaderHost_ShaderCompiled(FeralTic.DX11.EffectInstance instance)
        {
            this.shader = instance;

            particleBinder = new ParticleEffectBinderCache(shader);
            colliderBinder = new ParticleColliderContext.ColliderShaderBinder(shader);
        }


        public void Dispose()
        {
            if (shader != null)
            {
                shader.Dispose();
            }
        }

        
        public EvveTo.Particles.eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Sdf; }
        }

        public void Apply(FeralTic.DX11.RenderContext context, ParticleColliderContext colliderContext)
        {
            if (!this.enabled.Value)
            {
                return;
            }

            // Both a compiled shader and a connected sub-shader are needed; otherwise the pass is
            // skipped without error.
            if (shader != null && subShaderHost.IsConnected)
            {
                if (fieldnormals.Value)
                {
                    shader.SelectTechnique("Process");
                }
                else
                {
                    shader.SelectTechnique("ProcessNormal");
                }

                // The collider context binds its resources first, then restitution and the
                // sub-shader's variables are set, and only then are pass 0 applied and the
                // dispatch issued; CleanUpCS afterwards resets compute state on the container's
                // context.
                colliderContext.AttachContext(particleBinder, colliderBinder);


                shader.SetBySemantic("RESTITUTION", this.restitution.Value);

                subShaderHost.Apply();

                shader.ApplyPass(container.RenderContext, 0);
                colliderContext.DispatchAll(context);

                container.RenderContext.CleanUpCS();
            }
        }


        public Func<bool> UpdateProperties
        {
            get;
            set;
        }


        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IEffectManager shaderManager)
        {
            
        }


        /// <summary>
        /// Yields an empty array rather than null when the effect has not compiled, so callers
        /// always get an array.
        /// </summary>
        public byte[] BinaryData
        {
            get {
                if (subShaderHost.Effect.IsCompiled)
                {
                    return (byte[])subShaderHost.Effect.ByteCode;
                }
                else
                {
                    return new byte[0];
                }
            }
        }

        public void LoadBinaryData(byte[] data)
        {
            // A shader is loaded from bytes only in embedded mode with non-empty data; null or
            // empty data, or any other mode, leaves the node unchanged.
            if (container.Context.AppMode == AppMode.Embedded && data != null && data.Length > 0)
            {
                subShaderHost.BindShader(data);

                particleBinder = new ParticleEffectBinderCache(shader);
                colliderBinder = new ParticleColliderContext.ColliderShaderBinder(shader);
            }

        }

    }
}
