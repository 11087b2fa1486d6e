/*
 * Signed-distance-field particle collider whose distance function comes from a connected function
 * builder rather than a fixed shape. AssignContainer binds the node as its own
 * IParticleColliderObject, creates Enabled and Restitution, and starts a SingleFunctionHandler
 * that compiles the collider effect; each Compiled event rebuilds the two shader binders from the
 * new instance. Apply then runs that compute shader against the collider context once a shader
 * exists.
 */
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.Runtime;
using System;


namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "Collider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.funcfield")]
    public class FunctionColliderNode : ISceneGraphNodeInstance, IParticleColliderObject
    {
        ParticleEffectBinderCache particleBinder;
        ParticleColliderContext.ColliderShaderBinder colliderBinder;

        private SeldaVik.API.DX11.ISceneGraphNodeContainer container;
        private SeldaVik.API.INodeParameter<bool> enabled;
        private SeldaVik.API.INodeParameter<float> restitution;

        private Core.DX11.SingleFunctionHandler<Core.DX11.DistanceFunctionBuilder> builder;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;


            this.container.BindInterface<IParticleColliderObject>(this);
            this.enabled = this.container.PresetEnabledToggle(true);

            this.restitution = this.container.CreateParameter<float>("Restitution", 1.0f);


            this.builder = new Core.DX11.SingleFunctionHandler<Core.DX11.DistanceFunctionBuilder>();
            // The replacement swaps the include line in the template for the builder's function
            // name, so the compiled shader calls the connected distance function.
            builder.Initialize(container, "particles.compute.colliders.Collider",
                new Func<string, Core.DX11.DistanceFunctionBuilder, string>[]
                {
                    (code, func) => code.Replace("#include <distancefunction.fxh>",
                    func.FunctionName)
                });

            builder.Compiled += Builder_Compiled;
        }

        /// <summary>
        /// The binders are tied to one effect instance, so they are rebuilt whenever a recompile
        /// produces a new one.
        /// </summary>
        void Builder_Compiled(object sender, EventArgs e)
        {
            particleBinder = new ParticleEffectBinderCache(builder.ShaderInstance);
            colliderBinder = new ParticleColliderContext.ColliderShaderBinder(builder.ShaderInstance);
        }

        public void Dispose()
        {
            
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

            // Without a compiled shader Apply does nothing.
            if (builder.ShaderInstance != null)
            {
                var shader = builder.ShaderInstance;

                // Order matters: the collider context binds its resources first, then restitution
                // and the builder's own variables are set, and only then are pass 0 applied and
                // the dispatch issued; CleanUpCS afterwards resets compute state on the
                // container's render context.
                colliderContext.AttachContext(particleBinder, colliderBinder);


                shader.SetBySemantic("RESTITUTION", this.restitution.Value);

                builder.Apply();

                shader.ApplyPass(container.RenderContext, 0);
                colliderContext.DispatchAll(context);

                container.RenderContext.CleanUpCS();
            }
        }


        /// <summary>
        /// Not assigned here; setup happens in AssignContainer, and Initialize below is left empty.
        /// </summary>
        public Func<bool> UpdateProperties
        {
            get;
            set;
        }


        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IEffectManager shaderManager)
        {
            
        }
    }
}
