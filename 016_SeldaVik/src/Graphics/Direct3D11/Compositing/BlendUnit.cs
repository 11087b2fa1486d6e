using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Unmap된 Resource와, 해당 unmap된 resource를 설정하기 위한 정보가 들어있는 Property들
    /// </summary>
    public class BlendUnit
    {
        private BlendUnitProperties props;
        public Texture2dReadView InputTexture;
        public LookupMaskSource LookupMaskSource;
        public BlendUnitProperties Properties { get; set; }
        
        public BlendUnit()
        {
            // props is never exposed. Properties starts null until it is assigned, and the mixer
            // reads it without a null check.
            props = new BlendUnitProperties();
            LookupMaskSource = new LookupMaskSource();
        }
    }
}
