/*
 * Runs an ordered chain of post-processing units over a rendered scene. SetSceneResult stores the
 * scene's views and resets the current texture to the scene colour. Apply then locks a render
 * target from the device cache for each unit, feeds the unit the current texture, and makes the
 * unit's output the next unit's input. Context commands run inline between units. Shared resources
 * registered during a frame stay locked until the next Apply; the final output target stays locked
 * until the next SetSceneResult.
 */
using System;
using System.Collections.Generic;

using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class ScenePostProcessorContext : IScenePostProcessorContext
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Texture2dReadView sceneOutputColorReadView;
        private Texture2dReadView sceneOutputDepthReadView;
        private Texture2dDepthView sceneOutputReadonlyDepthView;
        private Texture2dReadView sceneOutputStencilReadView;
        private Texture2dReadView sceneOutputNormalReadView;

        public ScenePostProcessorContext( Direct3D11GraphicsDevice graphicsDevice )
        {
            this.graphicsDevice = graphicsDevice;
            // One slot per enum name. Indexing by (int)kind therefore requires the kind values to
            // run from 0 with no gaps.
            this.orderedCommands = new ScenePostProcessorCommand[ Enum.GetNames( typeof( ScenePostProcessorKind ) ).Length ];
            this.sharedResources = new ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>[ Enum.GetNames( typeof( ScenePostProcessorSharedResourceKind ) ).Length ];
        }

        public Texture2dReadView SceneOutputColorReadView
        {
            get { return this.sceneOutputColorReadView; }
        }

        public Direct3D11GraphicsContext GraphicsContext { get { return this.graphicsContext; } }
        public Texture2dReadView DepthTexture { get { return this.sceneOutputDepthReadView; } }
        public Texture2dReadView NormalTexture { get { return this.sceneOutputNormalReadView; } }
        public Texture2dReadView StencilTexture { get { return this.sceneOutputStencilReadView; } }
        public Texture2dDepthView ReadOnlyDepthTextureView { get { return this.sceneOutputReadonlyDepthView; } }
        public Texture2dReadView EmissiveTexture { get; set; }
        public Texture2dReadView ObjectIDTexture { get; set; }

        /// <summary>
        /// An unregistered kind has a null entry here, so callers check IsSharedResourceAvailable
        /// first.
        /// </summary>
        public Texture2dReadView GetSharedResource( ScenePostProcessorSharedResourceKind resourceKind )
        {
            return this.sharedResources[ (int)resourceKind ].Resource.ReadView;
        }

        /// <summary>
        /// Each kind can be registered once per frame. The entries are unlocked and cleared at the
        /// start of the next Apply.
        /// </summary>
        public void RegisterSharedResource( ScenePostProcessorSharedResourceKind resourceKind, ResourcePoolEntry<Graphics.Direct3D11.RenderTargetWithReadView, Graphics.Direct3D11.RenderTargetDesc> resource )
        {
            if( this.sharedResources[ (int)resourceKind ] != null )
                throw new InvalidOperationException( "this resource was already registered" );

            this.sharedResources[ (int)resourceKind ] = resource;
        }

        public bool IsSharedResourceAvailable( ScenePostProcessorSharedResourceKind resourceKind )
        {
            return this.sharedResources[ (int)resourceKind ] != null;
        }

        public Texture2dReadView CurrentTexture
        {
            get { return this.currentColorReadView; }
        }

        /// <summary>
        /// Valid only after an Apply that ran at least one unit, and only until the next
        /// SetSceneResult.
        /// </summary>
        public FrameBufferView LastFrameBuffer
        {
            get { return this.lastWriteTexture.Resource.FrameBuffer; }
        }

        public Texture2dRenderView LastWriteView
        {
            get { return this.lastWriteTexture.Resource.RenderView; }
        }

        public Core.Graphics.Camera Camera { get; private set; }

        private Texture2dReadView currentColorReadView;
        private ScenePostProcessorCommand[] orderedCommands;
        private ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>[] sharedResources;
        private ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> lastWriteTexture;
        private Direct3D11GraphicsContext graphicsContext;

        public void SetSceneResult( Core.Graphics.Camera camera, Texture2dReadView sceneOutputColorReadView, Texture2dReadView sceneOutputNormalReadView, Texture2dReadView sceneOutputDepthReadView, Texture2dReadView sceneOutputStencilReadView, Texture2dDepthView sceneOutputReadonlyDepthView )
        {
            this.Camera = camera;
            this.sceneOutputColorReadView = sceneOutputColorReadView;
            this.sceneOutputDepthReadView = sceneOutputDepthReadView;
            // Resets the chain input to the scene colour so the next Apply starts from the new
            // scene.
            currentColorReadView = this.sceneOutputColorReadView;
            this.sceneOutputReadonlyDepthView = sceneOutputReadonlyDepthView;
            this.sceneOutputStencilReadView = sceneOutputStencilReadView;
            this.sceneOutputNormalReadView = sceneOutputNormalReadView;

            // The previous chain's final output is returned to the cache here, since a new scene
            // replaces it.
            if( lastWriteTexture != null )
            {
                lastWriteTexture.Unlock();
                lastWriteTexture = null;
            }
        }

        public void Apply( Direct3D11.Direct3D11GraphicsContext graphicsContext, IReadOnlyList<ScenePostProcessorCommand> postProcessors, bool smartOrdering )
        {
            //global shared resources
            for( int i = 0; i < sharedResources.Length; i++ )
            {
                if( sharedResources[ i ] != null )
                {
                    sharedResources[ i ].Unlock();
                    sharedResources[ i ] = null;
                }
            }

            this.graphicsContext = graphicsContext;

            IReadOnlyList<ScenePostProcessorCommand> orderedCommandBatch;
            // Smart ordering keeps one unit per kind, in enum order. A later command of the same
            // kind replaces an earlier one, and context commands are dropped. Empty slots hold
            // no-op commands. For example, registering two Bloom units keeps only the second.
            if( smartOrdering == true )
            {
                //ordered pass on processors
                for( int i = 0; i < orderedCommands.Length; i++ )
                    orderedCommands[ i ] = ScenePostProcessorCommand.Null();
                for( int i = 0; i < postProcessors.Count; i++ )
                {
                    var cmd = postProcessors[ i ];
                    if( cmd.CommandType == ScenePostProcessorCommandType.Unit )
                    {
                        int kind = (int)cmd.Unit.Descriptor.Kind;
                        orderedCommands[ kind ] = ( cmd );
                    }
                }

                orderedCommandBatch = orderedCommands;
            }
            else
            {
                orderedCommandBatch = postProcessors;
            }

            ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> prevTexture = null;
            for( int i = 0; i < orderedCommandBatch.Count; i++ )
            {
                var processor = orderedCommandBatch[ i ];
                if( processor.CommandType == ScenePostProcessorCommandType.Unit )
                {
                    var unit = processor.Unit;

                    // The output keeps the current texture's format unless the unit asks for its
                    // own.
                    var format = unit.Descriptor.CustomOutputFormat.HasValue ?
                      unit.Descriptor.CustomOutputFormat.Value :
                      CurrentTexture.Format;

                    // Same size as the current texture, compute-visible and without mips. Units
                    // that need mips lock their own targets, as bloom does.
                    var rtDesc = new Direct3D11.RenderTargetDesc()
                    {
                        Format = format,
                        IsComputeVisible = true,
                        MipChain = false,
                        Size = CurrentTexture.Size
                    };

                    var outputTexture = graphicsDevice.ResourceCache.LockRenderTarget( rtDesc );

                    // DrawTransparentObjects runs at once on the graphics context. Every other
                    // unit is pushed to the device command encoder, with its input and output
                    // captured in the command.
                    if( unit.Descriptor.Kind == ScenePostProcessorKind.DrawTransparentObjects )
                    {
                        unit.Apply( this, CurrentTexture, outputTexture.Resource.FrameBuffer );
                    }
                    else
                    {
                      var procCmd = new ScenePostProcessorUnitCommand()
                      {
                          Context=this,
                          input = CurrentTexture,
                          outputFrameBuffer = outputTexture.Resource.FrameBuffer,
                          Unit = unit
                      };

                      graphicsDevice.CommandEncoder.PushBaseCommand( procCmd );
                    }

                    // The previous output is unlocked once it has been handed to this unit. With
                    // units A, B and C: A writes T1; B reads T1 and writes T2, and T1 is unlocked;
                    // C reads T2 and writes T3, and T2 is unlocked. T3 stays locked as
                    // lastWriteTexture.
                    if( prevTexture != null )
                    {
                        prevTexture.Unlock();
                    }
                    prevTexture = outputTexture;

                    // Context commands that follow, through CurrentTexture, and the next unit all
                    // see this output.
                    currentColorReadView = outputTexture.Resource.ReadView;
                }
                else if( processor.CommandType == ScenePostProcessorCommandType.ContextCommand )
                {
                    processor.ContextAction( this );
                }
            }

            // Stays null if no unit ran.
            lastWriteTexture = prevTexture;
        }
    }
}
