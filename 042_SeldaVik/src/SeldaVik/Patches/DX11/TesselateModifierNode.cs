/*
 * Three stream-out auto modifiers, each naming its shader, creating parameters in Initialized,
 * pushing them to the shader in Prepare, and returning a shallow copy of the parent geometry in
 * PrepareClone. The two tessellation nodes set the copy's topology to a three-control-point patch
 * list for their shaders, while VertexNormals uses a plain triangle list.
 */
using SeldaVik.API.DX11;
using SharpDX.Direct3D;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Tesselate", Category = "Modifiers", SubCategory = "StreamOut", SystemName = "flt.dx11.sg.automod.tesselate")]
    public class TesselateModifierNode :StreamOutAutoModifierNode
    {
        protected override string ShaderName
        {
            get { return "Tesselate"; }
        }

        private INodeParameter<float> minperi;
        private INodeParameter<float> maxperi;
        private INodeParameter<float> mint;
        private INodeParameter<float> maxt;

        protected override void Initialized()
        {
            // Unlike the other three parameters, Min Perimeter has no limit.
            this.minperi=Container.CreateParameter<float>("Min Perimeter", 0.1f);
            this.maxperi=Container.CreateParameter<float>("Max Perimeter", 50f).SetLimit(0, float.MaxValue);
            // The range 0 to 64 matches the Direct3D 11 maximum tessellation factor.
            this.mint=Container.CreateParameter<float>("Min Tessel", 1f).SetLimit(0, 64);
            this.maxt=Container.CreateParameter<float>("Max Tessel", 2f).SetLimit(0, 64);

        }

        protected override void Prepare()
        {
            // These names must match the variables in the Tesselate shader.
            this.ShaderInstance.SetByName("minperi", this.minperi.Value);
            this.ShaderInstance.SetByName("maxperi", this.maxperi.Value);
            this.ShaderInstance.SetByName("mintessel", this.mint.Value);
            this.ShaderInstance.SetByName("maxtessel", this.maxt.Value);
        }

        protected override IDxGeometry PrepareClone(IDxGeometry parent)
        {
            // The topology is set on the copy, not on the parent.
            IDxGeometry clone = parent.ShallowCopy();
            clone.Topology = PrimitiveTopology.PatchListWith3ControlPoints;
            return clone;
        }
    }


    [SceneGraphNode(Name = "TesselateStatic", Category = "Modifiers", SubCategory = "StreamOut", SystemName = "flt.dx11.sg.automod.tesselatestatic")]
    public class TesselateStaticModifierNode:StreamOutAutoModifierNode
    {
        protected override string ShaderName
        {
            get { return "TesselateStatic"; }
        }

        private INodeParameter<float> factor;

        protected override void Initialized()
        {
            
            // Factor is limited to 0 to 1 and scaled up in Prepare.
            this.factor=Container.CreateParameter<float>("Factor", 0.1f).SetLimit(0, 1);
        }

        protected override void Prepare()
        {
            // The factor is scaled into the 0 to 64 tessellation range, so 0.1 gives 6.4 and 1
            // gives 64.
            this.ShaderInstance.SetByName("factor",factor.Value*64);
        }

        protected override IDxGeometry PrepareClone(IDxGeometry parent)
        {
            IDxGeometry clone = parent.ShallowCopy();
            clone.Topology = PrimitiveTopology.PatchListWith3ControlPoints;
            return clone;
        }
    }

    [SceneGraphNode(Name = "VertexNormals", Category = "Modifiers", SubCategory = "StreamOut", SystemName = "flt.dx11.sg.automod.vnormals")]
    public class VertexNormalsModifierNode : StreamOutAutoModifierNode
    {
        protected override string ShaderName
        {
            get { return "VertexNormals"; }
        }

        protected override void Initialized()
        {
            
        }

        protected override void Prepare()
        {
            
        }

        protected override IDxGeometry PrepareClone(IDxGeometry parent)
        {
            IDxGeometry clone = parent.ShallowCopy();
            // Vertex normals work on plain triangles, so the copy uses a triangle list instead of
            // patches.
            clone.Topology = PrimitiveTopology.TriangleList;
            return clone;
        }
    }

}
