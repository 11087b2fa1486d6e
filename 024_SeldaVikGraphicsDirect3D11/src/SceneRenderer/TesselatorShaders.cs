/*
 * Holds hull and domain shader pairs for three tessellation schemes, Flat, Phong and PlaneNormal,
 * each loaded from its own effect, and returns them by TesselationMode. GetPipeline_Tesselation
 * fills both outputs at once, while GetHullShader and GetDomainShader each return one stage. All
 * three fall back to the flat pair for any mode they do not name, and Dispose releases all six
 * shaders.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Tesselators", SchaderCollectionStorage.Default)]
    public class TesselatorShaders : IDisposable
    {
        [ShaderDescriptor("/fx/scene/tesselation/FlatTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
        protected HullShaderResource hs_flat;

        [ShaderDescriptor("/fx/scene/tesselation/FlatTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
        protected DomainShaderResource ds_flat;

        [ShaderDescriptor("/fx/scene/tesselation/PhongTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
        protected HullShaderResource hs_phong;

        [ShaderDescriptor("/fx/scene/tesselation/PhongTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
        protected DomainShaderResource ds_phong;

        [ShaderDescriptor("/fx/scene/tesselation/PNTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
        protected HullShaderResource hs_pn;

        [ShaderDescriptor("/fx/scene/tesselation/PNTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
        protected DomainShaderResource ds_pn;

        public void GetPipeline_Tesselation(TesselationMode tesselationMode,
                                            out HullShaderResource hullShader,
                                            out DomainShaderResource domainShader)
        {
            // Flat is assigned up front so both out parameters are always set, and any mode not
            // matched below, Flat included, keeps it.
            hullShader = hs_flat;
            domainShader = ds_flat;

            switch (tesselationMode)
            {
                case TesselationMode.Phong:
                    hullShader = hs_phong;
                    domainShader = ds_phong;
                    break;

                // PlaneNormal uses the pair loaded from PNTesselation.fx.
                case TesselationMode.PlaneNormal:
                    hullShader = hs_pn;
                    domainShader = ds_pn;
                    break;
            }
        }

        public HullShaderResource GetHullShader(TesselationMode tesselationMode)
        {
            switch (tesselationMode)
            {
                // Unknown modes share the Flat branch, so an out-of-range enum value returns
                // hs_flat instead of throwing.
                default:
                case TesselationMode.Flat:
                    return hs_flat;

                case TesselationMode.Phong:
                    return hs_phong;

                case TesselationMode.PlaneNormal:
                    return hs_pn;
            }
        }

        public DomainShaderResource GetDomainShader(TesselationMode tesselationMode)
        {
            switch (tesselationMode)
            {
                // Same fallback as GetHullShader, so for any mode the two getters return stages
                // from the same scheme.
                default:
                case TesselationMode.Flat:
                    return ds_flat;

                case TesselationMode.Phong:
                    return ds_phong;

                case TesselationMode.PlaneNormal:
                    return ds_pn;
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref hs_flat);
            Utilities.SafeDispose(ref hs_phong);
            Utilities.SafeDispose(ref hs_pn);

            Utilities.SafeDispose(ref ds_flat);
            Utilities.SafeDispose(ref ds_phong);
            Utilities.SafeDispose(ref ds_pn);
        }
    }
}
