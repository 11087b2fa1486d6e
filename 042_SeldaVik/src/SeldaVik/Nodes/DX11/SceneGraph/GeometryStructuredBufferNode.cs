/*
 * Builds a StructuredGeometry from one connected generator, either a CPU geometry generator or a
 * compute generator, then runs the connected compute modifier on it. Connection requests accept at
 * most one modifier and at most one generator of either kind, and the connect and disconnect
 * handlers store or clear them. Update does its work at most once per frame: OnBeginFrame clears
 * the updated flag, and Update sets it again. A change to the geometry properties sets invalidate,
 * so the buffers are re-initialized before the next fill. With a CPU generator, its data is copied
 * into the geometry on every update, and the initializer is Reset again after a rebuild request or
 * a re-initialization.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using System;

    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.DX11.Rendering;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Maths;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.DX11.SceneGraph;
    using SeldaVik.Runtime;

    using SharpDX;



    [SceneGraphNode(Name = "Geometry", Category = "StructuredBuffer", SystemName = "flt.dx11.sg.geometry.structuredBuffer", Author = "daldetro", Help = "Builds a geometry object using Structured buffers, in order to allow Compute Shader modifiers")]
    public class GeometryStructuredBufferNode : ISceneGraphNodeInstance, IComputeGeometryObject {

        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;

        private StructuredGeometry geometry;

        public StructuredGeometry Geometry => this.geometry;

        private ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();
        /// <summary>
        /// Starts true so that the first Update initializes the buffers from baseproperties.
        /// </summary>
        private bool invalidate = true;
        /// <summary>
        /// Set when a CPU generator connects, when it raises RebuildRequested, or when the buffers
        /// are re-initialized. It is cleared once cpuInitializer has been Reset.
        /// </summary>
        private bool rebuild = false;
        /// <summary>
        /// Limits Update to one run per frame; OnBeginFrame resets it.
        /// </summary>
        private bool updated = false;

        private IComputeModifierObject modifier;
        private IGeometryGenerator cpuGenerator;
        private IComputeGenerator computeGenerator;

        /// <summary>
        /// Exists only while a CPU generator is connected: it is created in OnConnect and disposed
        /// in OnDisconnect.
        /// </summary>
        private CPUGenerator cpuInitializer;

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.enabled = this.container.CreateParameter("Enabled", true);
            this.geometry = new StructuredGeometry(container.RenderDevice);
            this.container.BindInterface<IComputeGeometryObject>(this);
            this.container.Context.OnBeginFrame += this.OnBeginFrame;
            this.container.AddHandler<IComputeModifierObject>(allowmultiple: false);
            this.container.AddHandler<IGeometryGenerator>(allowmultiple: false);
            this.container.AddHandler<IComputeGenerator>(allowmultiple: false);

            this.container.Sink.SubObjectConnected += this.OnConnect;
            this.container.Sink.SubObjectDisconnected += this.OnDisconnect;
            this.container.Sink.SubObjectConnectionRequest += this.OnConnectionRequest;
            this.container.RegisterProperties(this.baseproperties);
            this.invalidate = true;
            // Any change to baseproperties marks the buffers for re-initialization on the next
            // Update.
            this.baseproperties.PropertyChanged += (sender, args) => this.invalidate = true;
        }

        private bool HasGenerator() {
            return this.cpuGenerator != null || this.computeGenerator != null;
        }


        private void OnBeginFrame(object sender, EventArgs e) {
            this.updated = false;
        }

        private void RebuildRequested(object sender, EventArgs e) {
            this.rebuild = true;
        }

        /// <summary>
        /// Accepts a modifier only if none is stored, and a generator of either kind only if
        /// neither generator is stored. Anything else is refused, so a CPU generator and a compute
        /// generator are never connected together.
        /// </summary>
        private bool OnConnectionRequest(object instance) {
            if (instance is IComputeModifierObject) {
                return this.modifier == null;
            }
            if (instance is IGeometryGenerator || instance is IComputeGenerator) {
                return !this.HasGenerator();
            }
            return false;
        }


        /// <summary>
        /// These are separate ifs rather than else-if, so an instance implementing several of these
        /// interfaces fills every slot it matches.
        /// </summary>
        private void OnConnect(object instance) {
            if (instance is IComputeModifierObject) {
                this.modifier = (IComputeModifierObject)instance;
            }
            if (instance is IGeometryGenerator) {
                this.cpuGenerator = (IGeometryGenerator)instance;
                this.cpuGenerator.RebuildRequested += this.RebuildRequested;
                this.cpuInitializer = new CPUGenerator(this.container.RenderDevice);
                this.rebuild = true;
            }
            if (instance is IComputeGenerator) {
                this.computeGenerator = (IComputeGenerator)instance;
            }
        }

        private void OnDisconnect(object instance) {
            if (instance is IComputeModifierObject) {
                this.modifier = null;
            }
            if (instance is IGeometryGenerator) {
                // Unsubscribes before the reference is cleared, so the old generator's rebuild
                // requests stop reaching this node.
                this.cpuGenerator.RebuildRequested -= this.RebuildRequested;
                this.cpuGenerator = null;
                this.cpuInitializer.Dispose();
                this.cpuInitializer = null;
                
            }

            if (instance is IComputeGenerator) {
                this.computeGenerator = null;
            }
        }


        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings) {
            if (this.updated) {
                return;
            }
            // A disabled node returns before updated is set, so this check runs again on each call
            // within the same frame.
            if (!this.enabled.Value) return;
            // When the caller passes no settings, a new one is built on every call for this node's
            // device and render context.
            if (settings == null) {
                settings = new SceneGraphSettings(this.container.RenderDevice) {
                    RenderContext = this.container.RenderContext
                };
            }

            // The CPU path takes precedence over the compute path.
            if (this.cpuGenerator != null) {
                this.cpuGenerator.Update(parent, settings);
                if (this.invalidate) {
                    this.geometry.Initialize(this.baseproperties);
                    this.invalidate = false;
                    // Re-initialized buffers force the CPU initializer to be Reset before the next
                    // copy.
                    this.rebuild = true;
                    
                }
                if (this.rebuild && this.cpuGenerator != null) {
                    this.cpuInitializer.Reset(this.container.RenderContext, this.cpuGenerator);
                    this.rebuild = false;
                }
                // Pipeline resources are cleaned up before each GPU step here and again inside
                // ApplyModifiers.
                this.container.RenderContext.CleanUpPipelineResources();
                this.geometry.CopyInitial(this.container.RenderContext, this.cpuInitializer);
                this.ApplyModifiers(settings);
            }
            else if (this.computeGenerator != null) {
                this.computeGenerator.Update(parent, settings);
                if (this.invalidate) {
                    this.geometry.Initialize(this.baseproperties);
                    this.invalidate = false;
                    this.rebuild = true;
                }

                this.container.RenderContext.CleanUpPipelineResources();
                bool generated = this.computeGenerator.Generate(this.geometry);
                // The modifier and the index copy run only when Generate reports true.
                if (generated) {
                    this.ApplyModifiers(settings);
                }
            }
            // Also set when neither generator is connected, so Update does nothing more for the
            // rest of that frame.
            this.updated = true;
        }


        /// <summary>
        /// Runs the modifier through the scene manager's child processor, then copies the indices
        /// as the last step.
        /// </summary>
        private void ApplyModifiers(SceneGraphSettings settings) {
            this.container.RenderContext.CleanUpPipelineResources();
            this.container.SceneManager.ChildProcessor.ProcessChild<IComputeModifierObject>(this.modifier, () => this.modifier.Modify(this, null, settings), true);
            this.geometry.CopyIndices(this.container.RenderContext);
        }
                
        /// <summary>
        /// cpuInitializer is disposed only if a CPU generator is still connected. The geometry is
        /// disposed, but its field is not cleared.
        /// </summary>
        public void Dispose() {
            if (this.cpuInitializer != null) {
                this.cpuInitializer.Dispose();
                this.cpuInitializer = null;
            }
            if (this.geometry != null) {
                this.geometry.Dispose();
            }
        }
    }
}
