using System;
using System.Collections.Generic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// What a scene graph renderer hands down to the objects it renders: the device and context,
    /// the kind of pass, the target size, the cameras and the world matrix of the object being
    /// drawn, under the layer matrices pushed by its parents.
    /// </summary>
    public class SceneGraphSettings
    {
        private CameraSettings camera;
        private readonly Stack<LayerMatrix> layers = new Stack<LayerMatrix>();
        private readonly Stack<DX11TextureCube[]> environments = new Stack<DX11TextureCube[]>();
        private readonly List<IRenderObject> alphaObjects = new List<IRenderObject>();
        private readonly List<PointLight> pointLights = new List<PointLight>();

        public SceneGraphSettings(RenderDevice device)
        {
            RenderDevice = device;
            World = Matrix.Identity;
            Camera = new CameraSettings();
            CameraBuffer = new ConstantBuffer<CameraCBuffer>(device);
        }

        /// <summary>Raised by a renderer that asks its scene to be drawn again with these settings.</summary>
        public event EventHandler OnSubRender;

        /// <summary>Raises OnSubRender: the renderer draws its scene again with these settings.</summary>
        public void RequestSubRender(object sender)
        {
            OnSubRender?.Invoke(this, EventArgs.Empty);
        }

        public RenderDevice RenderDevice { get; private set; }

        public RenderContext RenderContext { get; set; }

        public eRenderHint RenderHint { get; set; }

        public int TargetWidth { get; set; }

        public int TargetHeight { get; set; }

        public int ViewportIndex { get; set; }

        public bool HasStencil { get; set; }

        public float CurrentTime { get; set; }

        /// <summary>The depth of the scene, bound read-only while a pass draws over it.</summary>
        public DX11DepthStencil ReadOnlyDepth { get; set; }

        public DX11RenderTarget2D CurrentTarget { get; set; }

        /// <summary>The world matrix of the object being drawn.</summary>
        public Matrix World { get; set; }

        /// <summary>The renderer's camera; setting it makes it the active camera too.</summary>
        public CameraSettings Camera
        {
            get { return camera; }
            set
            {
                camera = value;
                ActiveCamera = value;
            }
        }

        /// <summary>The camera the objects are drawn with (the main one unless a layer set another).</summary>
        public CameraSettings ActiveCamera { get; private set; }

        /// <summary>The camera matrices as a constant buffer, written by UpdateCBuffer.</summary>
        public ConstantBuffer<CameraCBuffer> CameraBuffer { get; private set; }

        /// <summary>Makes the camera the main and active one; with none a default camera is used.</summary>
        public void SetMainCamera(CameraSettings camera)
        {
            Camera = camera ?? new CameraSettings();
        }

        public void SetActiveCamera(CameraSettings camera)
        {
            ActiveCamera = camera;
        }

        /// <summary>Writes the active camera's matrices and their inverses into CameraBuffer.</summary>
        public void UpdateCBuffer()
        {
            var data = new CameraCBuffer()
            {
                View = ActiveCamera.View,
                Projection = ActiveCamera.Projection,
                ViewProjection = ActiveCamera.ViewProjection,
                InverseView = Matrix.Invert(ActiveCamera.View),
                InverseProjection = Matrix.Invert(ActiveCamera.Projection),
                InverseViewProjection = Matrix.Invert(ActiveCamera.ViewProjection)
            };
            CameraBuffer.Update(RenderContext, ref data);
        }

        /// <summary>Starts a scene: identity world matrix and no layer matrices.</summary>
        public void ResetWorldMatrix()
        {
            World = Matrix.Identity;
            layers.Clear();
        }

        /// <summary>
        /// Sets the object's world matrix; with applyLayers the pushed layer matrices transform it
        /// too, the innermost first.
        /// </summary>
        public void ApplyWorldMatrix(Matrix world, bool applyLayers = true)
        {
            if (applyLayers)
            {
                foreach (var layer in layers)
                {
                    world = layer.InvertOrder ? layer.Matrix * world : world * layer.Matrix;
                    if (layer.Replace)
                    {
                        break;
                    }
                }
            }
            World = world;
        }

        /// <summary>
        /// Pushes a layer matrix for the objects drawn until PopLayerMatrix; replace drops the
        /// layers pushed before it, invertOrder applies it before the object's world matrix.
        /// </summary>
        public void PushLayerMatrix(Matrix matrix, bool replace, bool invertOrder)
        {
            layers.Push(new LayerMatrix(matrix, replace, invertOrder));
        }

        public void PopLayerMatrix()
        {
            layers.Pop();
        }

        /// <summary>Sets the scene semantics (camera, target size, time) the effect declares.</summary>
        public void SetGlobalSemantics(EffectInstance instance, RenderSemanticCache cache)
        {
            cache.ApplyGlobals(instance, this);
        }

        /// <summary>Sets the world semantics (world, world view, world view projection) the effect declares.</summary>
        public void UpdateWorldMatrices(EffectInstance instance, RenderSemanticCache cache)
        {
            cache.ApplyWorld(instance, this);
        }

        /// <summary>Hands an object to the alpha pass, which draws it after the solid ones.</summary>
        public void AttachAlpha(IRenderObject renderObject)
        {
            alphaObjects.Add(renderObject);
        }

        public void AttachPointLight(PointLight light)
        {
            pointLights.Add(light);
        }

        /// <summary>Sets the environment and irradiance cube maps for the objects drawn until PopEnvironment.</summary>
        public void PushEnvironment(RenderContext context, DX11TextureCube environment, DX11TextureCube irradiance)
        {
            environments.Push(new DX11TextureCube[] { environment, irradiance });
        }

        public void PopEnvironment(RenderContext context)
        {
            environments.Pop();
        }

        private struct LayerMatrix
        {
            public LayerMatrix(Matrix matrix, bool replace, bool invertOrder)
            {
                Matrix = matrix;
                Replace = replace;
                InvertOrder = invertOrder;
            }

            public Matrix Matrix;
            public bool Replace;
            public bool InvertOrder;
        }
    }
}
