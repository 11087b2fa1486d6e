/*
 * Sorts a sequence of effect action results into separate lists, one per result kind, and packs
 * them into an EffectActionAggregatorResult. Each result adds only the member that matches its
 * Result kind. Input results add two entries, a slice count delegate and an int action, so those
 * two lists grow together and stay index-aligned. The result object rejects null lists, accepts
 * empty ones, and exposes the same list instances as read-only views.
 */
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    public class EffectActionAggregator
    {
        public static EffectActionAggregatorResult Aggregate(IEnumerable<EffectActionResult> effectActions)
        {
            // sliceCounts and inputActions are only ever appended in the same case, so index i in
            // both lists describes the same input pin.
            List<Func<SeldaVik.Core.Collections.ISliceCount>> sliceCounts = new List<Func<Core.Collections.ISliceCount>>();
            List<Action<int>> inputActions = new List<Action<int>>();
            List<Action<DX11RenderSettings>> globalSettingsActions = new List<Action<DX11RenderSettings>>();
            List<Action<DX11ObjectRenderSettings, DX11RenderSettings>> objectSettingsActions = new List<Action<DX11ObjectRenderSettings, DX11RenderSettings>>();
            List<EffectVariable> orphans = new List<EffectVariable>();

            foreach (EffectActionResult action in effectActions)
            {
                // A Result value with no matching case adds nothing and is silently skipped. The
                // other result members of that item are never read.
                switch (action.Result)
                {
                    case EffectActionResult.ResultType.Input:
                        sliceCounts.Add(action.inputPinResult.SliceCount);
                        inputActions.Add(action.inputPinResult.Action);
                        break;
                    case EffectActionResult.ResultType.GlobalSemantic:
                        globalSettingsActions.Add(action.globalResult.Action);
                        break;
                    case EffectActionResult.ResultType.LocalSemantic:
                        objectSettingsActions.Add(action.localResult.Action);
                        break;
                    case EffectActionResult.ResultType.Orphan:
                        orphans.Add(action.nopResult.EffectVariable);
                        break;
                }
            }

            // The lists are handed over as they are, with no copy. An empty input sequence yields
            // five empty lists, not nulls.
            return new EffectActionAggregatorResult(
                sliceCounts,
                inputActions,
                globalSettingsActions,
                objectSettingsActions,
                orphans);
        }
    }

    /// <summary>
    /// Holds the five lists built by Aggregate. SliceActions and InputActions are index-aligned
    /// when the lists come from Aggregate.
    /// </summary>
    public class EffectActionAggregatorResult
    {
        private List<Func<SeldaVik.Core.Collections.ISliceCount>> sliceCounts;
        private List<Action<int>> inputActions;
        private List<Action<DX11RenderSettings>> globalSettingsActions;
        private List<Action<DX11ObjectRenderSettings, DX11RenderSettings>> objectSettingsActions;
        private List<EffectVariable> orphans;

        /// <summary>
        /// Each property returns the backing List typed as IReadOnlyList, so callers see later
        /// changes to that list but cannot add through the property.
        /// </summary>
        public IReadOnlyList<Action<int>> InputActions { get { return inputActions; } }

        public IReadOnlyList<Func<SeldaVik.Core.Collections.ISliceCount>> SliceActions { get { return sliceCounts; } }

        public IReadOnlyList<Action<DX11RenderSettings>> GlobalSettingsActions { get { return globalSettingsActions; } }

        public IReadOnlyList<Action<DX11ObjectRenderSettings, DX11RenderSettings>> ObjectSettingsActions { get { return objectSettingsActions; } }

        public IReadOnlyList<EffectVariable> Orphans { get { return orphans; } }

        public EffectActionAggregatorResult(
            List<Func<SeldaVik.Core.Collections.ISliceCount>> sliceCounts,
            List<Action<int>> inputActions,
            List<Action<DX11RenderSettings>> globalSettingsActions,
            List<Action<DX11ObjectRenderSettings, DX11RenderSettings>> objectSettingsActions,
            List<EffectVariable> orphans)
        {
            // Only null is rejected. Empty lists are valid, and an empty effect sequence produces
            // exactly that.
            if (sliceCounts == null) throw new ArgumentNullException(nameof(sliceCounts));
            if (inputActions == null) throw new ArgumentNullException(nameof(inputActions));
            if (globalSettingsActions == null) throw new ArgumentNullException(nameof(globalSettingsActions));
            if (objectSettingsActions == null) throw new ArgumentNullException(nameof(objectSettingsActions));
            if (orphans == null) throw new ArgumentNullException(nameof(orphans));

            this.sliceCounts = sliceCounts;
            this.inputActions = inputActions;
            this.globalSettingsActions = globalSettingsActions;
            this.objectSettingsActions = objectSettingsActions;
            this.orphans = orphans;
        }
    }
}
