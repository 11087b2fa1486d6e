/*
 * Exposes a NoiseDelay sub-shader as a graph node with time, frequency, offset and strength
 * inputs. Initialize creates the sub-shader and its four parameters. It then installs an
 * UpdateProperties callback that copies the current parameter values into the sub-shader's
 * property bag.
 */
using EvveTo;
using EvveTo.Modules.SubShaders;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SharpDX;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name="NoiseDelay",
                    Category="SubShaders",
                    SubCategory="Displacers",
                    SystemName= "flt.dx11.sg.subshader.noisedelay")]
	public class NoiseDelaySubNode : AbstractSubShaderObject<NoiseDelay>
	{
        INodeParameter<float> t;
        INodeParameter<Vector3> freq;
        INodeParameter<Vector3> offset;
        INodeParameter<float> noisestr;

        protected override void Initialize()
        {
            subShader = new NoiseDelay();
            t = container.CreateParameter<float>("Time", 0.0f);
            freq = container.CreateParameter<Vector3>("Frequency", new Vector3(1.0f));
            offset = container.CreateParameter<Vector3>("Offset", Vector3.Zero);
            noisestr = container.CreateParameter<float>("Strength", 1.0f);
            // The callback reads the parameter values each time it runs, so edits take effect at
            // the next property update without any re-registration.
            this.subShader.UpdateProperties = () =>
            {
                var pb = subShader.Properties;
                pb.Frequency = freq.Value;
                pb.Offset = offset.Value;
                pb.Strength = noisestr.Value;
                pb.Time = t.Value;
            };
        }
	}
}
