/*
 * Runs a user C# script against a render scene. The base class supplies the script container, and
 * Apply prepares the script, then forwards the scene to the compiled instance when one exists.
 * SceneFileNode calls Apply through the scene controller interface before it draws.
 */
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using D3DDevice = SharpDX.Direct3D11.Device;
using SeldaVik.Patches.DX11;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNodeAttribute(Name = "SceneCS", Category = "Scripts", SystemName = "flt.dx11.sg.scenecript")]
    public class CSSceneScriptObjectNode : BaseScriptObjectNode<ISceneController>, ISceneControllerObject
    {
        public CSSceneScriptObjectNode(ScriptContainer<ISceneController> scriptContainer, IErrorPanel errorPanel) : base(scriptContainer, errorPanel) { }

        protected override void Bind()
        {
            Container.BindInterface<ISceneControllerObject>(this);
        }

        public void Apply(DX11RenderScene scene)
        {
            // An exception from preparing or running the script only has its message written to
            // the console. It is not rethrown, so the caller's draw goes on.
            try
            {
                Prepare();

                if (this.script.CompiledInstance != null)
                {

                    script.CompiledInstance.Apply(scene);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }


        protected override string TemplateCode
        {
            get
            {
                return "scenecontroller.cs";
            }
        }

    }


}
