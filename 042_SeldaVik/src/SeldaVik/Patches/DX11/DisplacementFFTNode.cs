/*
 * Displacement sub-shader node that takes its 1D texture from a connected FFT object each time the
 * sub-shader refreshes its properties.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using EvveTo.Modules.SubShaders;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11;

using EvveTo;

namespace SeldaVik.Patches.DX11 {
    [SceneGraphNode(Name = "DisplaceFFT", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.dfft")]
    public class DisplacementFFTNode : AbstractSubShaderObject<Displace1DTexture> {
        private GenericHandler<IFFTObject> ffthandler;

        protected override void Initialize()
        {
            subShader = new Displace1DTexture();
            ffthandler = new GenericHandler<IFFTObject>(container);
            container.RegisterProperties<Displace1DTexture.PropertyBag>(subShader.Properties, pi => pi.EvveToAllowProperty(),pi => pi.EvveToName());
            // Runs when the sub-shader asks for fresh values: the FFT object is updated before its
            // texture is read. With no FFT object connected, or with a texture that is not 1D, the
            // texture is null.
            subShader.UpdateProperties = () =>
            {
                var properties = subShader.Properties;

                if (ffthandler.Interface != null)
                {
                    ffthandler.Interface.Update(container.RenderContext);
                    properties.Texture = ffthandler.Interface.FFT.FFTTexture as FeralTic.DX11.IDxTexture1D;
                }
                else {
                    properties.Texture = null;
                }
            };
        }
    }
}
