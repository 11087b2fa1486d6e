/*
 * Chooses the render state for a run of passes. After Reset, the first Apply pushes the lit
 * stencil state without blending, and every later Apply pushes the additive lit state so results
 * accumulate. Each Apply pushes one state, so each must be matched by a Restore, which pops one.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public sealed class DefferedRenderState
    {
        private readonly StencilTestStates stencilStates ;
        /// <summary>
        /// Starts false, so an Apply before any Reset pushes the additive state.
        /// </summary>
        private bool isFirstPass;

        public DefferedRenderState( StencilTestStates stencilStates )
        {
            if( stencilStates == null )
            {
                throw new ArgumentNullException( nameof(stencilStates) );
            }

            this.stencilStates = stencilStates;
        }

        public void Reset()
        {
            this.isFirstPass = true;
        }

        public void Apply( Direct3D11GraphicsContext graphicsContext )
        {
            if( this.isFirstPass )
            {
                graphicsContext.PushState( stencilStates.NoBlendLit );
            }
            else
            {
                graphicsContext.PushState( this.stencilStates.AdditiveLit );
            }
            this.isFirstPass = false;
        }

        public void MarkPass()
        {
            this.isFirstPass = false;
        }

        public bool IsFirstPass
        {
            get => isFirstPass;
        }

        public void Restore( Direct3D11GraphicsContext graphicsContext )
        {
            graphicsContext.PopState();
        }
    }
}
