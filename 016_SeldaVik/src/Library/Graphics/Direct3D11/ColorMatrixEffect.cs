/*
 * Multiplies the colors of a 2D input by a 4x4 matrix through a compositing effect holder, which
 * also applies the mask and the dry/wet mix. The constructor gets the shader collection and builds
 * a holder whose only table entry is a pixel-stage constant buffer the size of a Matrix. Apply
 * transposes the matrix and uploads it, sets the normal and masked pipeline states, gives the
 * holder the dry/wet amount and the input, and runs it. It returns the holder's read view.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides Color matrix effect.
    /// </summary>
    public class ColorMatrixEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private ColorMatrixShader shaders;
        private CompositingEffectHolder effectHolder;

        /// <summary>
        /// Holds the transposed matrix so that it can be passed by ref to the holder's buffer
        /// write.
        /// </summary>
        private Matrix inputMatrix = new Matrix();

        #endregion Private Fields

        #region Public Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="ColorMatrixEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public ColorMatrixEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;


            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                                                                    () => new ColorMatrixShader(this.graphicsDevice));


            var rtable = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

            // The default buffer size is the size of a Matrix, which is exactly what
            // WriteDefaultBufferData receives below.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, rtable, "Color Matrix", SharpDX.Utilities.SizeOf<Matrix>());
        }



        #endregion Public Constructors



        #region Public Methods

        /// <summary>
        /// Applies the color matrix.
        /// </summary>
        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, Matrix matrix, float dryWet)
        {
            // A null input returns null and does not touch the holder.
            if (input == null)
            {
                return null;
            }

            var dc = graphicsDevice.GraphicsContext;

            // The caller's matrix is transposed before upload, so the buffer holds its columns
            // where its rows were.
            inputMatrix = Matrix.Transpose(matrix);

            //pipeline state
            var ps = shaders.GetPipelineState();

            // Both pipeline states come from the same collection, one for the unmasked pass and
            // one for the masked pass.
            effectHolder.SetPipelineState(ps);

            //properties
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineStateMask());

            effectHolder.WriteDefaultBufferData(ref inputMatrix);

            effectHolder.SetDryWet(dryWet);

            effectHolder.SetProperties(input, null, null);

            //apply
            effectHolder.Apply(input);

            // The view is owned by the effect holder and stays valid until Dispose.
            return effectHolder.ReadView;
        }
        #endregion Public Methods

        public void Dispose()
        {
            effectHolder.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);

        }
    }
}
