/*
 * Builds the gravity subshader node straight in a scene-graph container and reads the ISubShader
 * it exposes through its single sub-object source pin. It checks the subshader's type and function
 * signature. The test then wraps the subshader code in a minimal compute effect, compiles it, lets
 * the subshader apply its pin values, and reads the prefixed Center variable back.
 */
using System.Linq;
using EvveTo.Modules.SubShaders;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11;
using SeldaVik.Tests.Effects;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class SubShaderNodeTests
    {
        // A subshader node of the compute modifiers (flt.dx11.sg.subshader.gravity) in a
        // scene-graph container: its property bag becomes its pins, it hands the modifier host its
        // function from the data folder, and applying it sets the pin values on the host's effect.
        [Fact]
        public void GravitySubShaderNodeSetsItsPinsOnTheHostEffect()
        {
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var node = new Node(new NodeCreationArgs("Gravity", 0, 0));
                // The container gets no scene manager, so this test passes only if creating the
                // node and reading its subshader need none.
                var container = new SceneGraphNodeContainer(null, device, context);
                container.Initialize(node, null, typeof(GravitySubNode));
                ((INodeParameter<Vector3>)container.Parameters.Single(p => p.Name == "Center")).Value = new Vector3(1, 2, 3);

                var subShader = (ISubShader)node.PinList.Select(p => p.RawInstance).OfType<ISubObjectSourcePin>().Single().RawObject;
                Assert.Equal(eSubShaderObjectType.Direction, subShader.SubShaderType);
                Assert.Contains("float3 " + subShader.FunctionName + "(float3 p, float3 n, float d)", subShader.BaseCode);

                // BaseCode alone has no entry point or technique, so a one-thread compute shader
                // and a Modify technique are appended to make the effect compile.
                var code = subShader.BaseCode
                    + "\n[numthreads(1, 1, 1)] void CS() { }\n"
                    + "technique11 Modify { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }\n";
                using (var host = new EffectInstance(device, DX11Effect.CompileFromString(code)))
                {
                    subShader.Apply(host);
                    var center = host.GetVariableByName(subShader.FunctionName + "_Center").AsVector().GetFloatVector();
                    // The float3 Center reads back as a float4 whose fourth component is 0.
                    Assert.Equal(new Vector4(1, 2, 3, 0), center);
                }
            }
        }
    }
}
