/*
 * Builds the six view matrices and the shared projection needed to render a cube map from one
 * point. CubePosition sets the output spread to six slices and fills slot i with the left-handed
 * look-at matrix for face i. CubeProjection supplies the matching square perspective that every
 * face uses.
 */
using System;
using DX = SharpDX;

using SeldaVik.Core.Maths;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics
{
    [FunctionLibrary("CubeMapUtils")]
    public static class CubeMapUtils
    {
        [Metadata("flt.library.graphics.cubemap.cubeview", "CubeViews", "Transform", SubCategory = "", Author = "Seldavik", HeaderKey = "")]
        [Operator(false)]
        public static void CubePosition(DX.Vector3 position, ref Spread<DX.Matrix> view)
        {
            view.SliceCount = 6;

            for(int i = 0; i < 6; i++)
            {
                view[i] = SeldaVik.Core.Graphics.CubeMapTransforms.LookatLH(position, i);
            }
        }

        [Metadata("flt.library.graphics.cubemap.cubeprojection", "CubeProjection", "Transform", SubCategory = "", Author = "Seldavik", HeaderKey = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static DX.Matrix CubeProjection(float near = 1.0f, float far = 5.0f)
        {
            // A 90-degree field of view with aspect ratio 1 makes each face's frustum a square
            // quarter-turn wide, so the six faces meet edge to edge; near and far default to 1 and
            // 5.
            return DX.Matrix.PerspectiveFovLH((float)Math.PI / 2, 1.0f, near, far);
        }
    }
}
