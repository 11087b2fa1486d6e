/*
 * Builds setters that copy values from a ComputeRenderContext into effect variables. The renderers
 * call them each frame before applying a pass.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;
using System.Collections.Generic;
namespace SeldaVik.Graphics.Direct3D11.Effects {
    public  static class ComputeActionFactory {
        /// <summary>
        /// Each effect variable is checked once, when the list is built. Variables that match no
        /// rule add nothing, so an effect without matching variables yields an empty list.
        /// </summary>
        public static List<Action<ComputeRenderContext>> ProcessLayerContextActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect) {
            var result = new List<Action<ComputeRenderContext>>();
            for (var i = 0; i < effect.VariableCount; i++) {
                var varAction = TryGetLayerContextActions(effect.GetVariableByIndex(i));
                if (varAction != null) {
                    result.Add(varAction);
                }
            }
            return result;
        }
        /// <summary>
        /// A match needs both the type name "uint" and the semantic OUTPUTELEMENTCOUNT. A uint
        /// variable with any other semantic returns null.
        /// </summary>
        private static Action<ComputeRenderContext> TryGetLayerContextActions(EffectVariable effectVar) {
            // Semantic scalar
            if (effectVar.TypeName == "uint" && effectVar.Semantic == "OUTPUTELEMENTCOUNT") {
                // Write binding
                return (gS) => { effectVar.TrySetUInt((uint)gS.OutputElementCount); };
            }
            return null;
        }
    }
    /// <summary>
    /// Per-dispatch state filled by a renderer before the context actions run.
    /// </summary>
    public class ComputeRenderContext {
        public int OutputElementCount;
        public StructuredBufferWriteView OutputView;
    }

}
