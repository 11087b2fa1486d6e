using SeldaVik.API.Graph;
using SeldaVik.Graph.Model;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.API.DX11
{
    /// <summary>
    /// Metadata for a scene graph node, which uses the scene graph patch type
    /// </summary>
    public class SceneGraphNodeMetadata : AbstractNodeMetadata
    {
        /// <summary>
        /// Initializes an SceneGraphNodeMetadata
        /// </summary>
        public void Initialize(INodeBuilder builder, SceneGraphNodeAttribute attribute)
        {
            // Naming comes from the attribute, but the patch type is always SceneGraphPatch,
            // whatever the attribute says.
            NodeBuilder = builder;
            Name = attribute.Name;
            Category = attribute.Category;
            SubCategory = attribute.SubCategory;
            SystemName = attribute.SystemName;

            PatchType = typeof(SceneGraphPatch);
        }
    }
    /// <summary>
    /// This attribute specifies a node in a SceneGraph compositing context
    /// </summary>
    public class SceneGraphNodeAttribute : SeldaVik.API.NodeAttribute
    {
    }
}
