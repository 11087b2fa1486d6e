/*
 * Patch node whose only work is creating a string parameter named Path, marked with the File
 * string type and an empty default, when a container is assigned; Evaluate and Dispose do nothing.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "RawShader",
        Category = "DX11",
        SubCategory = "Script",
        Author = "daldetro",
        SystemName = "flt.spreadflow.direct3d11.layer.rawshaderscript",
        Header = "CodeFile")]
    [Script("HLSL", "template.fx", "fx")]

    public class RawShaderLayerScriptNode : IRootNodeInstance
    {
        private IRootNodeContainer container;
        private INodeParameter<string> file;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // A new parameter is created on every AssignContainer call and its reference kept in
            // file.
            file = container.CreateParameter<string>("Path","").SetStringType(Runtime.StringType.File);
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
        }
    }
}
