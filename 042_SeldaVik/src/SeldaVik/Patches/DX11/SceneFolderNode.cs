/*
 * Renders one scene, chosen by index, from a folder of scene files. Changing the Path or firing
 * the Reload bang reloads every file in the folder into a list of DX11RenderScene. Render picks
 * one scene, applies the colour flag and any connected ISceneControllerObject, then draws it
 * instanced or plainly depending on the parent's type. The input layout for each path is cached
 * along with the scene it was built for and rebuilt when that scene changes.
 */
using SeldaVik.Runtime;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "SceneFolder", Category = "Controllers", SubCategory = "", SystemName = "flt.dx11.sg.multiscenefile")]
    public class SceneFolderNode : ISceneGraphNodeInstance, IRenderableControllerObject
    {
        private ISceneControllerObject controller;

        List<DX11RenderScene> scenes = new List<DX11RenderScene>();

        private INodeParameter<string> folder;
        private INodeParameter<int> index;
        private INodeParameter<bool> applycolor;
        private INodeParameter<bool> reload;

        InputLayout layout;
        InputLayout instancelayout;
        /// <summary>
        /// These record which scene each cached layout was built for, since a layout depends on
        /// that scene's first geometry.
        /// </summary>
        DX11RenderScene layoutscene;
        DX11RenderScene instancelayoutscene;

        #region ISceneGraphNodeInstance implementation

        protected ISceneGraphNodeContainer Container { get; private set; }

        public bool ProvidesGeometry { get { return true; } }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;

            Container.BindInterface<IRenderableControllerObject>(this);

            Container.AddHandler<ISceneControllerObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            folder = container.CreateParameter<string>("Path", "").SetStringType(StringType.Folder);
            folder.ValueChanged += file_ValueChanged;

            index = container.CreateParameter<int>("Index", 0);
            applycolor = container.CreateParameter<bool>("Use Color", true);

            reload = container.CreateParameter<bool>("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);
            reload.ValueChanged += file_ValueChanged;
        } 
        #endregion

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISceneControllerObject)
            {
                controller = null;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if(instance is ISceneControllerObject)
            {
                controller = (ISceneControllerObject)instance;
            }
        }

        void file_ValueChanged(object sender, EventArgs e)
        {
            // The list is cleared before loading, so an unreadable folder leaves it empty and
            // Render then draws nothing.
            scenes.Clear();

            try
            {
                string[] files = System.IO.Directory.GetFiles(folder.Value);
                foreach (var f in files)
                {
                    // Files that fail to read or initialize are skipped, so the list holds only
                    // the scenes that loaded.
                    try
                    {
                        string file = System.IO.File.ReadAllText(f);
                        var scene = new DX11RenderScene();

                        scene.Initialize(Container.RenderDevice, Container.RenderContext, file);
                        scenes.Add(scene);
                    }
                    catch
                    {
                    }
                   

                }
            }
            catch
            {
            }
        }

        public void Render(IRenderableObject parent, SceneGraphSettings settings)
        {
            if (scenes.Count == 0)
                return;

            // Wraps the index into range, negative values included. With 3 scenes, -1 gives ((-1 %
            // 3) + 3) % 3 = 2, and 4 gives ((4 % 3) + 3) % 3 = 1.
            var scene = scenes[((index.Value % scenes.Count) + scenes.Count) % scenes.Count];
            // Set from the parameter on every render, so the stencil override below does not carry
            // over to the next render.
            scene.ApplyColor = applycolor.Value;

            if(controller != null)
                controller.Apply(scene);

            // These parent types take the instanced path, whose layout comes from the scene's
            // TransformBuffer; a stencil parent also has colour turned off.
            if (parent is EvveTo.Nodes.Materials.Instanced10MaterialNode || parent is EvveTo.Nodes.Materials.InstancedSubMaterialNode|| parent is StencilDrawerNode)
            {
                if (parent is StencilDrawerNode)
                {
                    scene.ApplyColor = false;
                }

                // Built from the first object of the current scene, and rebuilt whenever a different
                // scene is drawn, including after a reload.
                if(instancelayout == null || instancelayoutscene != scene)
                {
                    if (instancelayout != null)
                        instancelayout.Dispose();
                    instancelayout = null;
                    instancelayoutscene = scene;
                    // Both paths read ObjectGroups[0].RenderObjects[0], so the chosen scene needs
                    // at least one group holding at least one object.
                    scene.TransformBuffer.Geometry = scene.ObjectGroups[0].RenderObjects[0].Geometry;
                    // The layout is validated against pass 0 of the parent's shader, so it matches
                    // that shader's input signature.
                    scene.TransformBuffer.ValidateLayout(parent.ShaderInstance.GetPass(0).Description.Signature, ref instancelayout);
                }

                scene.RenderInstanced(parent, instancelayout);
            }
            else
            {
                if(layout == null || layoutscene != scene)
                {
                    if (layout != null)
                        layout.Dispose();
                    layout = null;
                    layoutscene = scene;
                    // The plain path builds its layout from the first object's geometry itself
                    // rather than from the transform buffer.
                    scene.ObjectGroups[0].RenderObjects[0].Geometry.ValidateLayout(parent.ShaderInstance.GetPass(0).Description.Signature, ref layout);
                }

                scene.Render(parent, layout);
            }
        }

        public void Dispose()
        {
        }

    }
}
