using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Renders its parent once after every linked shader binder has bound into the parent's
    /// effect; it supplies no geometry of its own.
    /// </summary>
    public class AggregateBinderController : IRenderableControllerObject
    {
        private readonly MultipleGenericHandler<IShaderBinder> binders;

        public AggregateBinderController(MultipleGenericHandler<IShaderBinder> binders)
        {
            this.binders = binders;
        }

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void Render(IRenderableObject parent, SceneGraphSettings settings)
        {
            for (int i = 0; i < binders.ChildCount; i++)
            {
                binders.Children[i].AttachShader(parent.ShaderInstance);
                binders.Children[i].Bind();
            }
            parent.DrawGeometry(Matrix.Identity);
        }
    }
}
