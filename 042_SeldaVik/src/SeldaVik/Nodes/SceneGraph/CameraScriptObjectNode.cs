/*
 * Exposes a C#-scripted camera controller as a scene graph camera object. The base class supplies
 * the script plumbing. This node binds itself as ICameraObject, and on each Camera read it updates
 * resource key inputs and returns the compiled controller's camera settings.
 */
using SeldaVik.DX11;
using System;
using SeldaVik.API;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Model;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "CameraCS", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.camerascript")]
    public class CameraScriptObjectNode : BaseScriptObjectNode<ICameraController>, ICameraObject
    {
        public CameraScriptObjectNode(ScriptContainer<ICameraController> scriptContainer, IErrorPanel errorPanel)
            : base(scriptContainer, errorPanel)
        {
        }

        #region Constants

        protected override void Bind()
        {
            Container.BindInterface<ICameraObject>(this);
        }

        protected override string TemplateCode
        {
            get {
                return "camera.cs";
            }
        }

        #endregion

        #region ICameraObject implementation

        public CameraSettings Camera
        {
            get
            {
                try
                {
                    // Any exception from preparing inputs or from the script's Camera getter is
                    // written to the console and replaced by default settings; a script that is
                    // not yet compiled also yields defaults.
                    Prepare();
                    if (script.CompiledInstance != null)
                    {
                        return script.CompiledInstance.Camera;
                    }
                }
                
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return new CameraSettings();
                }
                return new CameraSettings();
            }
        }

        #endregion
    }
}
