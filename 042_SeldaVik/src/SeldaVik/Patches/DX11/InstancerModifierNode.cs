/*
 * Makes the parent geometry draw instanced by giving it a new instanced drawer that carries the
 * Count parameter. Indexed and vertex geometries each get their matching drawer type, and any
 * other geometry is left unchanged.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Instancer", Category = "Modifiers", SubCategory = "", SystemName = "flt.dx11.sg.modders.instanced")]
    public class InstancerModifierNode : ISceneGraphNodeInstance,
                                                IModifierObject
    {
        
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IModifierObject>(this);
            // Count defaults to 1 and has no limit set.
            this.instancecount=container.CreateParameter<int>("Count", 1);
        }

        public void Modify(IGeometryObject parent, IModifierObject parentmodifier, SceneGraphSettings settings)
        {
            // The two checks are independent. A fresh drawer is built on every Modify, so a change
            // to Count applies on the next call.
            if (parent.Geometry is DX11IndexedGeometry)
            {
                var geo=(DX11IndexedGeometry)parent.Geometry;
                var clone=new DX11InstancedIndexedDrawer();
                clone.InstanceCount=this.instancecount.Value;
                geo.AssignDrawer(clone);
            }

            if(parent.Geometry is DX11VertexGeometry)
            {
                var geo=(DX11VertexGeometry)parent.Geometry;
                var clone=new DX11InstancedVertexDrawer();
                clone.InstanceCount=this.instancecount.Value;
                geo.AssignDrawer(clone);
            }
            
        }

        public void Dispose()
        {
            
        }


        private INodeParameter<int> instancecount;
    }
}
