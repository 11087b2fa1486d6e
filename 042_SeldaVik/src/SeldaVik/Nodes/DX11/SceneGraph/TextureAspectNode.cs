/*
 * Supplies a transform matrix that scales by the aspect ratio of a texture taken from a connected
 * resource object. Each read of Matrix first updates the resource. If the resource holds a 2D
 * texture, its width and height go to AspectRatios.Crop and the result sets the scaling. With no
 * resource connected, or with a resource that is not a 2D texture, the identity matrix is
 * returned.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.DX11.Rendering;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Maths;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.Runtime;

    using SharpDX;


    [SceneGraphNode(Name = "TextureAspect", Category = "Texture", SystemName = "flt.dx11.sg.textureAspect")]
    public class TextureAspectNode : ISceneGraphNodeInstance, ITransformObject {

        private ISceneGraphNodeContainer container;
        private GenericHandler<IResourceObject> resource;

        public Matrix Matrix {
            get {
                if (this.resource.HasInterface) {
                    // The resource is updated on every read, with null parent and settings, so its
                    // current texture size is used.
                    this.resource.Interface.Update(null, null);
                    IDxShaderResource resource = this.resource.Interface.Resource;
                    if (resource is IDxTexture2D) {
                        IDxTexture2D tex = (IDxTexture2D)resource;
                        var sz = AspectRatios.Crop(new Size2(tex.Width, tex.Height));                        
                        // The components are crossed: the result's Y scales x and its X scales y,
                        // while z stays at 1.
                        return Matrix.Scaling(sz.Y, sz.X, 1f);
                    }
                    else return Matrix.Identity;
                }
                else return Matrix.Identity;
            }
        }

            
        public void AssignContainer(ISceneGraphNodeContainer container) {
           this.container = container;
           this.resource = new GenericHandler<IResourceObject>(container);
           this.container.BindInterface<ITransformObject>(this);
        }

        public void Dispose() {
        }
    }
}
