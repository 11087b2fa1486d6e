/*
 * Describes one library function as a node entry. Initialize sets the display name, category,
 * subcategory and system name, records T as the node type to create and sets the patch type to the
 * scene graph patch. SetBuilder attaches the node builder.
 */
using System;

using SeldaVik.API;
using SeldaVik.API.Graph;

using SharpDX;
using SharpDX.D3DCompiler;
using Newtonsoft.Json;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.DX11.Library
{
    public class LibraryItemMetadata : AbstractNodeMetadata
    {
        public Type NodeType { get; set; }
        public string LibraryName { get; set; }
        public FunctionReflection Function { get; set; }
        public string LibraryCode { get; set; }

        public void SetBuilder(INodeBuilder builder)
        {
            NodeBuilder = builder;
        }

        public void Initialize<T>(string name, string category, string subcategory, string systemname)
        {
            Name = name;
            SystemName = systemname;
            Category = category;
            SubCategory = subcategory;
            NodeType = typeof(T);
            PatchType = typeof(SeldaVik.DX11.SceneGraph.SceneGraphPatch);
        }
    }
}
