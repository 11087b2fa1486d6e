/*
 * Exposes an iqNoiseFFT sub-shader as a graph node whose texture input comes from an FFT object
 * that may or may not be connected. Other properties are registered from the property bag using
 * attribute-based filters and names. The texture is refreshed inside the UpdateProperties
 * callback.
 */
using EvveTo.Modules.SubShaders;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SharpDX;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "NoiseFFT",
                    Category = "SubShaders",
                    SubCategory = "Displacers",
                    SystemName = "flt.dx11.sg.subshader.noisefft")]
	public class NoiseFFTNode : AbstractSubShaderObject<iqNoiseFFT>
	{
        private GenericHandler<SeldaVik.DX11.SceneGraph.IFFTObject> ffthandler;

        protected override void Initialize()
        {
            subShader = new iqNoiseFFT();            

            // Its Interface can be null, so the callback checks it on every run.
            ffthandler = new GenericHandler<SeldaVik.DX11.SceneGraph.IFFTObject>(container,
                                                                             null);

            container.RegisterProperties<iqNoiseFFT.PropertyBag>(subShader.Properties,
                pi => pi.EvveToAllowProperty(),
                pi => pi.EvveToName());

            this.subShader.UpdateProperties = () =>
            {
                var pb = subShader.Properties;
                if (ffthandler.Interface != null)
                {
                    // The FFT object is updated in this node's render context before its texture
                    // is read, so the shader gets the result of that update. If no FFT object is
                    // present, the texture is set to null.
                    ffthandler.Interface.Update(this.container.RenderContext);
                    pb.Texture = (IDxTexture1D)ffthandler.Interface.FFT.FFTTexture;
                }
                else
                {
                    pb.Texture = null;
                }
            };
        }
	}
}
