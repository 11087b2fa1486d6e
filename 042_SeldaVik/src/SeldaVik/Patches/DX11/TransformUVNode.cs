/*
 * Builds a 2D scale-then-translate matrix from the Translation and Scale parameters and binds it
 * under the UV transform interface. Render draws once with this matrix, and Matrix returns the
 * same one.
 */
using SharpDX;
using System.Windows.Forms;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;



namespace SeldaVik.Patches.DX11
{
    [SceneGraphNodeAttribute(Name = "TransformUv", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.transformuv")]
    public class TransformUVNode : ISceneGraphNodeInstance, ITransformUVObject
    {
        INodeParameter<Vector2> translate;
        INodeParameter<Vector2> scale;

        protected ISceneGraphNodeContainer Container { get; private set; }

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<ITransformUVObject>(this);
            
            translate = Container.CreateParameter("Translation", Vector2.Zero);
            scale = Container.CreateParameter("Scale", new Vector2(1, 1));
        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Scales about the origin with no rotation, then translates. For example, Scale (2,2)
            // with Translation (0.5,0) sends (1,1) to (2.5,2). The defaults, Scale (1,1) and zero
            // Translation, give identity.
            Matrix m = Matrix.Transformation2D(Vector2.Zero, 0f, scale.Value, Vector2.Zero, 0f, translate.Value);
            parent.DrawGeometry(m);
        }

        

        public void Dispose()
        {
            
        }

        public Matrix Matrix
        {
            get
            {
                // Recomputed on each read, so it matches the matrix Render builds.
                Matrix m = Matrix.Transformation2D(Vector2.Zero, 0f, scale.Value, Vector2.Zero, 0f, translate.Value);
                return m;
            }
        }
    }
}
