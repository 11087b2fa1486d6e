/*
 * A node that owns an FFTResource and exposes it through IFFTObject. Each Update that is given a
 * render context refreshes the resource from the FFT state parameter.
 */
using SeldaVik.API.DX11;
using SeldaVik.API;

using SeldaVik.Core.States;
using SeldaVik.Core.DX11.Resources;



using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "FFTTexture", Category = "Resources", SystemName = "flt.dx11.sg.res.fft")]
    public class FFTTexture : ISceneGraphNodeInstance, IFFTObject
    {

        INodeParameter<FFTState> fftparam;

        ISceneGraphNodeContainer container;
        FFTResource fft;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IFFTObject>(this);
            fftparam = this.container.CreateParameter<FFTState>("FFT", new FFTState());
            fft = new FFTResource();
        }


        public void Dispose()
        {
            if (fft != null)
                fft.Dispose();
        }
        public FFTResource FFT
        {
            get { return fft; }
        }

        /// <summary>
        /// Skipped while the parameter holds null. Both the parameter and fft are created in
        /// AssignContainer, so this must not run before it.
        /// </summary>
        public void Update(FeralTic.DX11.RenderContext context)
        {
            if (fftparam.Value != null)
                fft.Update(context, fftparam.Value);
        }
    }
}
