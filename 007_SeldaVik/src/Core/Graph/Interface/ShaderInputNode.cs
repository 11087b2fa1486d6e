/*
 * Graph node that lets the patch's input provider create its pins once a container is assigned,
 * and re-attach them to the graph's input node on every Evaluate; Collect and Reset do nothing.
 */
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SharpDX;

namespace SeldaVik.Core.Graph.Interface
{
    public class ShaderInputNode : BaseShaderPatchNodeInstance
    {
        public override void Collect()
        {
           
        }

        public override void Reset()
        {
           
        }

        public override void Evaluate()
        {
            this.Container.ShaderPatch.inputProvider.AttachNode(this.Container);
        }

        protected override void Initialized()
        {
            this.Container.ShaderPatch.inputProvider.Init(this.Container);
        }
    }
}
