/*
 * Exposes the timeline's rulers: reading a ruler's time by index, and seeking to the next or
 * previous ruler.
 */
using System;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class RulerNodes
    {
        private readonly TimelineManagerBase timeline;

        public RulerNodes(TimelineManagerBase timeline)
        {
            if (timeline == null) throw new ArgumentNullException("timeline");
            this.timeline = timeline;
        }

        [OperatorAttribute(false)]
        [Slicewise(false)]
        [Metadata("flt.library.base.timeliner.rulerbyindex", "RulerByIndex", "Timeline", SubCategory = "", Author = "jdoe")]
        public float RulerByIndex(int index, out bool isValid)
        {
            // An out-of-range index, including any negative one or any index into an empty ruler
            // list, gives 0 with isValid false.
            if (index >= 0 && index < timeline.Timeline.Rulers.Count)
            {
                isValid = true;
                return timeline.Timeline.Rulers[index].Time;
            }
            else
            {
                isValid = false;
                return 0;
            }
        }

        [OperatorAttribute(true)]
        [Metadata("flt.library.base.timeliner.nextchapter", "NextChapter", "Timeline", SubCategory = "", Author = "jdoe")]
        public void NextChapter([BoolBehaviour(BoolBehaviour.Bang)]bool seek)
        {
            // Seeking happens only on a call where seek is true.
            if (seek)
            {
                timeline.SeekToNextRuler();
            }
        }

        [OperatorAttribute(true)]
        [Metadata("flt.library.base.timeliner.previouschapter", "PreviousChapter", "Timeline", SubCategory = "", Author = "jdoe")]
        public void PreviousChapter([BoolBehaviour(BoolBehaviour.Bang)]bool seek, float epsilon = 0)
        {
            if (seek)
            {
                // epsilon is passed through unchanged to the manager.
                timeline.SeekToPreviousRuler(epsilon);
            }
        }
    }
}
