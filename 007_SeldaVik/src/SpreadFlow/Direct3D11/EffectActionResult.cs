/*
 * Describes what processing one effect variable produced: no action, an input action keyed by
 * slice index, a frame-wide global action or a per-object local action. Each factory fills exactly
 * one payload and sets Result to name it, and the private constructor leaves the factories as the
 * only way to build a result. The payload fields are internal, so only this assembly reads them.
 */
using FeralTic.DX11;
using SeldaVik.Core.Collections;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    public class EffectActionResult
    {
        public enum ResultType
        {
            Orphan,
            Input,
            GlobalSemantic,
            LocalSemantic
        }

        public sealed class OrphanResult
        {
            public readonly EffectVariable EffectVariable;

            public OrphanResult(EffectVariable effectVariable)
            {
                if (effectVariable == null) { throw new ArgumentNullException("effectVariable"); }
                this.EffectVariable = effectVariable;
            }
        }

        public sealed class InputResult
        {
            readonly Action<int> applyAction;
            readonly Func<ISliceCount> sliceCount;

            public Action<int> Action
            {
                get
                {
                    return applyAction;
                }
            }

            public Func<ISliceCount> SliceCount
            {
                get
                {
                    return sliceCount;
                }
            }

            /// <summary>
            /// Only applyAction must be non-null; sliceCount is stored as given.
            /// </summary>
            public InputResult(Func<ISliceCount> sliceCount, Action<int> applyAction)
            {
                if (applyAction == null) { throw new ArgumentNullException("applyAction"); }
                this.applyAction = applyAction;
                this.sliceCount = sliceCount;
            }
        }

        public sealed class GlobalResult
        {
            /// <summary>
            /// Receives the frame-wide render settings.
            /// </summary>
            readonly Action<DX11RenderSettings> applyAction;
            public Action<DX11RenderSettings> Action { get { return applyAction; } }
            public GlobalResult(Action<DX11RenderSettings> applyAction)
            {
                if (applyAction == null) { throw new ArgumentNullException("applyAction"); }
                this.applyAction = applyAction;
            }
        }

        public sealed class LocalResult
        {
            /// <summary>
            /// Receives both the per-draw object settings and the frame settings, so it can set
            /// values that change from draw to draw.
            /// </summary>
            readonly Action<DX11ObjectRenderSettings, DX11RenderSettings> applyAction;
            public Action<DX11ObjectRenderSettings, DX11RenderSettings> Action { get { return applyAction; } }
            public LocalResult(Action<DX11ObjectRenderSettings, DX11RenderSettings> applyAction)
            {
                if (applyAction == null) { throw new ArgumentNullException("applyAction"); }
                this.applyAction = applyAction;
            }
        }

        /// <summary>
        /// Only the field matching resultType is set; the other three stay null.
        /// </summary>
        internal OrphanResult nopResult;
        internal InputResult inputPinResult;
        internal GlobalResult globalResult;
        internal LocalResult localResult;

        ResultType resultType;
        public ResultType Result
        {
            get { return resultType; }
        }

        /// <summary>
        /// Private so that every instance comes from a factory, which keeps the payload and
        /// resultType consistent.
        /// </summary>
        private EffectActionResult()
        {
        }

        public static EffectActionResult Orphan(EffectVariable effectVariable)
        {
            return new EffectActionResult() { nopResult = new OrphanResult(effectVariable), resultType = ResultType.Orphan };
        }

        public static EffectActionResult InputPin(Func<ISliceCount> sliceCount, Action<int> applyAction)
        {
            return new EffectActionResult() { inputPinResult = new InputResult(sliceCount, applyAction), resultType = ResultType.Input };
        }

        public static EffectActionResult Global(Action<DX11RenderSettings> applyAction)
        {
            return new EffectActionResult() { globalResult = new GlobalResult(applyAction), resultType = ResultType.GlobalSemantic };
        }

        public static EffectActionResult Local(Action<DX11ObjectRenderSettings, DX11RenderSettings> applyAction)
        {
            return new EffectActionResult() { localResult = new LocalResult(applyAction), resultType = ResultType.LocalSemantic };
        }

    }
}
