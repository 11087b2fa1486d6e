using System.Linq;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary> Lookup Texture랑 Additional Mask를 묶어서 하나의 Blend Unit Properties에 대한 설정으로 사용합니다. </summary>
    public class LookupMaskSource
    {
        public Texture2dReadView MaskTexture;
        public Texture2dReadView LayoutTexture;
        /// <summary>
        /// Selects the packed lookup shader set, with or without a mask.
        /// </summary>
        public bool IsLayoutPacked;
        public bool UseMaskRed;
        
        public bool IsMaskEnabled => MaskTexture != null;
        public bool IsLayoutEnabled => LayoutTexture != null;
    }
}
