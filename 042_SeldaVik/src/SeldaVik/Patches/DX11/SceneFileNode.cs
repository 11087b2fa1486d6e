/*
 * Loads a scene from a text file into a DX11RenderScene and draws it within the parent's draw.
 * Changing the Path parameter reads and initializes a new scene and resets the cached input
 * layouts. On each render of a loaded scene, a connected scene controller is applied before
 * drawing. Render uses instanced drawing for instanced material and stencil drawer parents and
 * ordinary drawing otherwise, building each layout from the first object of the first group.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using fg= SeldaVik.Graph.Interface;
using System.Windows.Forms;
using SharpDX.Direct3D11;
using SharpDX;
using FeralTic.DX11.Geometry;
using SharpDX.DXGI;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using EvveTo.Nodes.Materials;
using System.IO;


namespace SeldaVik.Patches.DX11
{
    [SceneGraphNodeAttribute(Name = "SceneFile", Category = "Controllers", SubCategory = "", SystemName = "flt.dx11.sg.scenefile")]
    public class SceneFileNode : ISceneGraphNodeInstance, IRenderableControllerObject
    {
        ISceneControllerObject controller = null;
        INodeParameter<string> file = null;

        protected ISceneGraphNodeContainer Container { get; private set; }


        public bool ProvidesGeometry
        {
            get { return true; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;

            Container.BindInterface<SeldaVik.DX11.Interfaces.IRenderableControllerObject>(this);
            Container.AddHandler<ISceneControllerObject>(false);
            // Only one controller is kept. A later connection replaces an earlier one, and any
            // scene controller disconnecting clears the field.
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.file = Container.CreateParameter("Path", "").SetStringType(SeldaVik.Runtime.StringType.File);

            this.file.ValueChanged += file_ValueChanged;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISceneControllerObject)
            {
                this.controller = null;
            }


        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISceneControllerObject)
            {
                this.controller = instance as ISceneControllerObject;

            }
        }

        void file_ValueChanged(object sender, EventArgs e)
        {
            // A failed read or initialization, such as a missing file, lands in the catch and sets
            // scene to null. Render then draws nothing until a later path loads.
            try
            {
                var text = File.ReadAllText(this.file.Value);
                // The layouts are cleared before the new scene is built, so the next draw rebuilds
                // them against the new geometry.
                this.layout = null;
                this.instancelayout = null;
                this.scene = new DX11RenderScene();
                this.scene.Initialize(Container.RenderDevice,Container.RenderContext, text);
            }
            catch 
            {
                this.scene = null;
            }
        }


        
        
        DX11RenderScene scene = null;
        /// <summary>
        /// Layouts are built on the first draw after a load and reused, so they match the shader
        /// signature of the first parent only.
        /// </summary>
        InputLayout layout = null;
        InputLayout instancelayout = null;

        public void Render(SeldaVik.DX11.Interfaces.IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (this.scene == null)
                return;

            // The controller runs on each frame before drawing, so a script can change the scene
            // it is about to render.
            if (this.controller != null)
            {
                this.controller.Apply(this.scene);
            }

            // The original ApplyColor value is saved here so it can be put back after the
            // instanced draw.
            bool applycolor = this.scene.ApplyColor;

            if (parent is Instanced10MaterialNode || parent is InstancedSubMaterialNode||parent is SeldaVik.DX11.SceneGraph.Nodes.StencilDrawerNode)
            {
                if (parent is SeldaVik.DX11.SceneGraph.Nodes.StencilDrawerNode)
                {
                    // The stencil drawer turns off scene color for its own draw only.
                    this.scene.ApplyColor = false;
                }

                if (instancelayout == null)
                {
                    // The instance transform buffer takes its geometry from the first object of
                    // the first group. Its layout is matched to the signature of pass 0 of the
                    // parent's shader.
                    this.scene.TransformBuffer.Geometry = scene.ObjectGroups[0].RenderObjects[0].Geometry;
                    this.scene.TransformBuffer.ValidateLayout(parent.ShaderInstance.GetPass(0).Description.Signature, ref this.instancelayout);
                }

                this.scene.RenderInstanced(parent, instancelayout);
                this.scene.ApplyColor = applycolor;
            }
            else
            {
                if (this.layout == null)
                {
                    // The non-instanced layout is built from the first object's geometry against
                    // pass 0's signature, then passed to the scene's draw.
                    this.scene.ObjectGroups[0].RenderObjects[0].Geometry.ValidateLayout(parent.ShaderInstance.GetPass(0).Description.Signature, ref layout);
                }

                this.scene.Render(parent, layout);
            }

        }



        public void Dispose()
        {
           
        }
    }
}
