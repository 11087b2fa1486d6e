// Stand-in for FeralTic's DX11ObjectGroup (the FeralTic DX11 layer, see README.md): a group of a
// scene file (JSON), its shader, layer and colours and the objects it draws.
using System.Collections.Generic;
using SharpDX;

namespace FeralTic.DX11
{
    public class DX11ObjectGroup
    {
        public string ShaderName { get; set; }

        public int LayerID { get; set; }

        public Color4 LayerColor { get; set; }

        public bool UseColorPalette { get; set; }

        public Color4[] ColorPalette { get; set; }

        public List<DX11RenderObject> RenderObjects { get; set; }
    }
}
