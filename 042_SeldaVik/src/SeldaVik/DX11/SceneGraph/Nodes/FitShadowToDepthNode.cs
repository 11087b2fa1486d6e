/*
 * Fits a shadow light camera to the region covered by the current depth buffer. AssignContainer
 * loads the BuildDepthBounds effect and creates a two-element Vector3 GPU buffer plus a staging
 * copy of it. Fit runs three compute passes over that buffer, copies it back to the CPU, and turns
 * the minimum and maximum corners into a centre and extent for ShadowMapUtilities.FromBoundingBox.
 * Dispose releases the effect and both buffers.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "FitDepth", Category = "Transform", SubCategory = "Shadow",
                    SystemName = "flt.dx11.sg.fitshadowtodepth")]
    public class FitShadowToDepthNode : ISceneGraphNodeInstance, ILightCameraBuilder
    {
        private class Properties
        {
            public Properties()
            {
                Inflate = 3;
            }

            public float Inflate { get; set; }
        }

        private Properties p = new Properties();
        private RenderDevice device;
        private EffectInstance shader;
        private DX11StructuredBuffer boundsBuffer;

        #region ISceneGraphNodeInstance Members

        private DX11StructuredBuffer readBackBuffer;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            device = container.RenderDevice;
            shader = EffectManager.Instance.GetInstance(device, "misc.BuildDepthBounds");
            // Fit reads element 0 as the minimum corner and element 1 as the maximum.
            boundsBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, 2, eDxBufferMode.Default);
            readBackBuffer = boundsBuffer.AsStaging();
            container.BindInterface<ILightCameraBuilder>(this);
            container.RegisterProperties(p);
        }

        public void Dispose()
        {
            shader.Dispose();
            boundsBuffer.Dispose();
            readBackBuffer.Dispose();
        }

        #endregion

        #region ILightCameraBuilder Members

        public void Fit(SceneGraphSettings settings, Vector3 lightDir, out Matrix lightView, out Matrix lightProj)
        {
            var context = settings.RenderContext;
            // Clear runs as a single dispatch on the bounds buffer before the bounds pass writes
            // to it.
            shader.SelectTechnique("Clear");
            shader.SetBySemantic("RWDEPTHBOUNDSBUFFER",boundsBuffer.UnorderedView);
            shader.ApplyPass(settings.RenderContext, 0);
            context.DispatchX(1, 1);
            context.CleanUpCS();

            shader.SelectTechnique("ComputeBounds");
            // This pass reads settings.ReadOnlyDepth and settings.ActiveCamera, so both must be
            // set when Fit runs.
            shader.SetBySemantic("DEPTHTEXTURE", settings.ReadOnlyDepth.ShaderView);
            shader.SetBySemantic("RWDEPTHBOUNDSBUFFER", boundsBuffer.UnorderedView);
            shader.SetBySemantic("PROJECTION", settings.ActiveCamera.Projection);
            shader.SetBySemantic("VIEWINVERSE", Matrix.Invert(settings.ActiveCamera.View));
            shader.ApplyPass(settings.RenderContext, 0);
            // The dispatch is sized from the depth texture's width and height, each paired with
            // 16.
            context.DispatchXY(settings.ReadOnlyDepth.Width, 16, settings.ReadOnlyDepth.Height, 16);
            context.CleanUpCS();

            shader.SelectTechnique("Resign");
            shader.SetBySemantic("RWDEPTHBOUNDSBUFFER", boundsBuffer.UnorderedView);
            shader.ApplyPass(settings.RenderContext, 0);
            context.DispatchX(1, 1);
            context.CleanUpCS();

            // Copying to the staging buffer and then reading it makes the CPU wait until the three
            // passes have finished and the bounds are known.
            context.Context.CopyResource(boundsBuffer.Buffer, readBackBuffer.Buffer);

            var data=readBackBuffer.ReadData<Vector3>(context);
            var bmin = data[0];
            var bmax = data[1];
            var diff = bmax - bmin;
            // For bmin (-1,0,-2) and bmax (3,1,2), diff is (4,1,4), the centre is (1,0.5,0), and
            // the extent below is 4.
            var bc = bmin + (diff * 0.5f);

            // The extent is the largest side of the box, so one value covers the longest axis.
            float extent = diff.X;

            extent = diff.Y > extent ? diff.Y : extent;
            extent = diff.Z > extent ? diff.Z : extent;

            ShadowMapUtilities.FromBoundingBox(lightDir, bc, extent, p.Inflate,
                                                  out lightView, out lightProj);
        }


        #endregion
    }
}
