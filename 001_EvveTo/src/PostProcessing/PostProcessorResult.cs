/*
 * Represents what a post processor asks for: nothing, a task run in place, or a task run into a
 * new target of a given format. The private constructor forces creation through the three factory
 * methods, and each fills only the payload that matches resultType. Handle switches on that tag
 * and passes the payload to the matching handler method, so the handler never touches the unused
 * fields.
 */
using FeralTic.DX11;

using SharpDX.DXGI;

namespace EvveTo.PostProcessing
{
    public class PostProcessorResult
    {
        public enum ResultType
        {
            Disabled,
            InPlace,
            NewTarget
        }

        public static PostProcessorResult Disabled()
        {
            PostProcessorResult result = new PostProcessorResult();
            // This payload carries no data, and Handle never reads it.
            result.disabledResult = new DisabledResult();
            result.resultType = ResultType.Disabled;
            return result;
        }

        public static PostProcessorResult InPlace(InPlacePostProcessorDelegate task)
        {
            PostProcessorResult result = new PostProcessorResult();
            result.inPlaceResult = new InPlaceResult(task);
            result.resultType = ResultType.InPlace;
            return result;
        }

        public static PostProcessorResult NewTarget(Format format, NewTargetPostProcessorDelegate task)
        {
            PostProcessorResult result = new PostProcessorResult();
            result.newTargetResult = new NewTargetResult(format, task);
            result.resultType = ResultType.NewTarget;
            return result;
        }

        internal void Handle(IPostProcessorResultHandler handler)
        {
            // A resultType outside the three cases falls through without calling the handler.
            switch (resultType)
            {
                case ResultType.Disabled:

                    handler.HandleDisabled();
                    break;
                case ResultType.InPlace:
                    handler.HandleInPlace(inPlaceResult.Task);
                    break;
                case ResultType.NewTarget:
                    handler.HandleNewTarget(this.newTargetResult.Format, this.newTargetResult.Task);
                    break;
            }
        }

        /// <summary>
        /// Private so every instance comes from a factory method with its tag and payload set
        /// together.
        /// </summary>
        private PostProcessorResult()
        {

        }


        public sealed class DisabledResult
        {
            public DisabledResult()
            { }
        }

        public sealed class InPlaceResult
        {
            private readonly InPlacePostProcessorDelegate task;


            public InPlacePostProcessorDelegate Task { get { return task; } }


            public InPlaceResult(InPlacePostProcessorDelegate task)
            {
                this.task = task;
            }
        }

        public sealed class NewTargetResult
        {
            private readonly Format format;
            private readonly NewTargetPostProcessorDelegate task;


            public Format Format { get { return format; } }
            public NewTargetPostProcessorDelegate Task { get { return task; } }

            public NewTargetResult(Format format, NewTargetPostProcessorDelegate task)
            {
                this.format = format;
                this.task = task;
            }
        }



        private NewTargetResult newTargetResult;
        private InPlaceResult inPlaceResult;
        private DisabledResult disabledResult;
        private ResultType resultType;
    }
}
