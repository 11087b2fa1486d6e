/*
 * Holds the frame-wide settings a layer is rendered with and the per-draw object settings that
 * validators and effect actions read. DX11RenderSettings carries the camera matrices, viewport and
 * counter values, the object validator list and shared buffers, and ValidateObject runs those
 * validators on one object. RenderSpace precomputes the same set of matrices so it can be copied
 * into the settings in one call.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using SharpDX.Direct2D1;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using FeralTic.DX11;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    /// <summary>
    /// Filled in for each draw call and passed to the validators and to per-object actions.
    /// </summary>
    public class DX11ObjectRenderSettings
    {
        public IDxGeometry Geometry { get; set; }

        public int DrawCallIndex;
        public Matrix WorldTransform;
        public int IterationIndex;
        public int IterationCount;
    }

    public class DX11RenderSettings
    {
        public CommandProcessor CommandProcessor;

        public eRenderHint RenderHint;
        public int RenderWidth, RenderHeight, RenderDepth;

        public int ViewportIndex;
        public int ViewportCount;

        public int DrawCallCount;

        public bool ResetCounter;
        public int CounterValue;

        public bool DepthOnly;

        public Matrix View;
        public Matrix RawProjection;
        public Matrix NormalizedProjection;
        public Matrix ViewProjection;
        public Matrix Aspect;
        public Matrix Crop;

        public bool PreserveShaderStages { get; set; } 

        /// <summary>
        /// Every matrix starts as identity, with one viewport at index 0, an empty validator list,
        /// no layer order and forward rendering.
        /// </summary>
        public DX11RenderSettings()
        {
            this.View = Matrix.Identity;
            this.RawProjection = Matrix.Identity;
            this.NormalizedProjection = Matrix.Identity;
            this.Aspect = Matrix.Identity;
            this.Crop = Matrix.Identity;
            this.ViewProjection = Matrix.Identity;
            this.ObjectValidators = new List<IDX11ObjectValidator>();
            this.LayerOrder = null;

            this.ViewportCount = 1;
            this.ViewportIndex = 0;
            this.RenderHint = eRenderHint.Forward;
        }

        public List<IDX11ObjectValidator> ObjectValidators { get; set; }
        public IDX11LayerOrder LayerOrder { get; set; }
        /// <summary>
        /// Disabled validators are ignored and the first enabled validator that fails ends the
        /// check; an empty list, or one holding only disabled validators, lets every object
        /// through.
        /// </summary>
        public bool ValidateObject(DX11ObjectRenderSettings obj) 
        {
            for (int i = 0; i < this.ObjectValidators.Count; i++)
            {
                var v = ObjectValidators[i];
                if (v.Enabled)
                {
                    if (!v.Validate(obj)) { return false; }
                }
            }

            return true;
        }

        public Func<int, Action> AttachSliceAction { get; set; }

        public IDxUnorderedResource BackBuffer { get; set; }
        public IDxShaderResource ReadBuffer { get; set; }
        public IDxGeometry Geometry { get; set; }

        /// <summary>
        /// Aspect and crop are stored inverted and multiplied after the projection. SharpDX uses
        /// row vectors, so a point passes through the view, the projection, the inverse aspect and
        /// then the inverse crop; with identity aspect and crop the result matches the two-matrix
        /// overload.
        /// </summary>
        public void ApplyTransforms(Matrix view, Matrix proj, Matrix aspect, Matrix crop)
        {
            this.View = view;
            this.RawProjection = proj;
            this.Aspect = Matrix.Invert(aspect);
            this.Crop = Matrix.Invert(crop);

            this.NormalizedProjection = RawProjection * Aspect * Crop;
            this.ViewProjection = View * NormalizedProjection;
        }

        /// <summary>
        /// Aspect and crop are reset to identity, so the normalized projection equals the raw one.
        /// </summary>
        public void ApplyTransforms(Matrix view, Matrix proj)
        {
            this.View = view;
            this.RawProjection = proj;
            this.Aspect = Matrix.Identity;
            this.Crop = Matrix.Identity;

            this.NormalizedProjection = RawProjection;
            this.ViewProjection = View * NormalizedProjection;
        }

        /// <summary>
        /// Values are copied as stored; the four-matrix RenderSpace constructor has already
        /// inverted aspect and crop, so nothing is inverted again here.
        /// </summary>
        public void ApplyTransforms(RenderSpace renderSpace)
        {
            this.View = renderSpace.View;
            this.RawProjection = renderSpace.RawProjection;
            this.Aspect = renderSpace.Aspect;
            this.Crop = renderSpace.Crop;

            this.NormalizedProjection = renderSpace.NormalizedProjection;
            this.ViewProjection = renderSpace.ViewProjection;
        }

        public void ResetMatrices()
        {
            this.View = Matrix.Identity;
            this.RawProjection = Matrix.Identity;
            this.Aspect = Matrix.Identity;
            this.Crop = Matrix.Identity;
            this.NormalizedProjection = Matrix.Identity;
            this.ViewProjection = Matrix.Identity;

        }
    }

    public class RenderSpace
    {
        public Matrix View;
        public Matrix Aspect;
        public Matrix Crop;
        public Matrix RawProjection;
        public Matrix NormalizedProjection;
        public Matrix ViewProjection;

        /// <summary>
        /// Same computation as the four-matrix ApplyTransforms, done once so the result can be
        /// reused.
        /// </summary>
        public RenderSpace(Matrix view, Matrix proj, Matrix aspect, Matrix crop)
        {
            this.View = view;
            this.RawProjection = proj;
            this.Aspect = Matrix.Invert(aspect);
            this.Crop = Matrix.Invert(crop);

            this.NormalizedProjection = RawProjection * Aspect * Crop;
            this.ViewProjection = View * NormalizedProjection;
        }

        public RenderSpace(Matrix view, Matrix projection)
        {
            this.View = view;
            this.RawProjection = projection;
            this.NormalizedProjection = projection;
            this.Aspect = Matrix.Identity;
            this.Crop = Matrix.Identity;
            this.ViewProjection = view * projection;
        }

        public RenderSpace()
        {
            this.View = Matrix.Identity;
            this.RawProjection = Matrix.Identity;
            this.NormalizedProjection = Matrix.Identity;
            this.Aspect = Matrix.Identity;
            this.Crop = Matrix.Identity;
            this.ViewProjection = Matrix.Identity;
        }
    }
}
