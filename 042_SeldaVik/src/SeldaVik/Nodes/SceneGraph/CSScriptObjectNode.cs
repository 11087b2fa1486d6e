/*
 * Node whose renderable-controller behaviour comes from a compiled C# script. Bind registers it as
 * IRenderableControllerObject, and TemplateCode names "controller.cs" as its template.
 * ProvidesGeometry and Render both forward to script.CompiledInstance when one exists; otherwise
 * ProvidesGeometry reports false and Render draws nothing.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Model;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.ComponentModel;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "RenderCS", Category = "Scripts", SystemName = "flt.dx11.sg.renderscript")]
    public class CSScriptObjectNode : BaseScriptObjectNode<IRenderableController>, IRenderableControllerObject
    {
        public CSScriptObjectNode(ScriptContainer<IRenderableController> scriptContainer, IErrorPanel errorPanel)
            : base(scriptContainer, errorPanel)
        {
        }

        #region IRenderableControllerObject Members
        public bool ProvidesGeometry
        {
            get {
                if (script.CompiledInstance != null)
                {
                    return script.CompiledInstance.ProvidesGeometry;
                }

                return false;
            }
        }
        #endregion

        protected override void Bind()
        {
            Container.BindInterface<IRenderableControllerObject>(this);
        }

        protected override string TemplateCode
        {
            get { return "controller.cs";  }
        }

        #region IRenderableControllerObject Members

        public void Render(IRenderableObject parent, SceneGraphSettings settings)
        {
            try
            {
                // Prepare from the base class runs on every call, before the compiled instance is
                // checked.
                Prepare();

                if (script.CompiledInstance != null)
                {
                    script.CompiledInstance.Render(parent, settings);
                }
            }
            catch (Exception e)
            {
                // Any exception from Prepare or from the script is caught and only its message is
                // written to the console, so a failing script does not stop the caller's render.
                Console.WriteLine(e.Message);
            }
        }

        #endregion
    }

}
