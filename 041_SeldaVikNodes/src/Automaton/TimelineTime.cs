/*
 * Stateless timing nodes over TimeSpan values. Between reports progress of a current time through
 * a start–end window. CrossOver reports whether the current time has passed a reference, and by
 * how much. TimeSpan assembles a TimeSpan from integer hours, minutes, seconds and milliseconds.
 * Each Evaluate recomputes every output from the sink values alone.
 */
namespace SeldaVik.Nodes.Automaton
{
    using System;
    using SeldaVik.Graph.Interface;
    using SeldaVik.API;
    using SeldaVik.Core.Maths;

    [AutomatonNode(Name = "Between", Category = "Timing", SystemName = "flt.automaton.timing.between")]
    public class TimeSpanBetweenNode : IAutomatonNodeInstance
    {
        private GenericDataSinkPin<TimeSpan> current;
        private GenericDataSinkPin<TimeSpan> starttime;
        private GenericDataSinkPin<TimeSpan> endtime;
        
        private GenericDataSourcePin<bool> isbetween;
        private GenericDataSourcePin<TimeSpan> elapsed;
        private GenericDataSourcePin<float> normalized;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            current = container.CreateSink<TimeSpan>("Current");
            starttime = container.CreateSink<TimeSpan>("Start");
            endtime = container.CreateSink<TimeSpan>("End");

            // The pin labels differ from the field names: the bool is exposed as "Crossed" and the
            // 0..1 fraction as "Between".
            isbetween = container.CreateSource<bool>("Crossed");
            elapsed = container.CreateSource<TimeSpan>("Elapsed");
            normalized = container.CreateSource<float>("Between");
        }

        public void Evaluate()
        {
            // Before the window, all outputs are reset: false, zero elapsed and 0.
            if (current.Value < starttime.Value)
            {
                isbetween.Value = false;
                elapsed.Value = TimeSpan.FromMilliseconds(0.0f);
                normalized.Value = 0.0f;
                return;
            }

            // After the window, elapsed is the full window length. For example, start 10 s, end 20
            // s and current 25 s give 10 s elapsed and 1.
            if (current.Value > endtime.Value)
            {
                isbetween.Value = false;
                elapsed.Value = endtime.Value - starttime.Value;
                normalized.Value = 1.0f;
                return;
            }

            // Both bounds are inclusive, so current equal to start or to end lands here. With
            // start 10 s and current 15 s, elapsed is 5 s, and normalized maps the milliseconds
            // from start..end onto 0..1.
            isbetween.Value = true;
            elapsed.Value = current.Value - starttime.Value;
            normalized.Value = ValueMap.MapClamp((float)current.Value.TotalMilliseconds, (float)starttime.Value.TotalMilliseconds, (float)endtime.Value.TotalMilliseconds, 0.0f, 1.0f);
        }

        public void Dispose()
        {

        }
    }



    [AutomatonNode(Name = "CrossOver", Category = "Timing", SystemName = "flt.automaton.timing.crossover")]
    public class TimeSpanCrossNode : IAutomatonNodeInstance
    {
        
        private GenericDataSinkPin<TimeSpan> current;
        private GenericDataSinkPin<TimeSpan> reference;
        private GenericDataSourcePin<bool> cross;
        private GenericDataSourcePin<TimeSpan> elapsed;

        public void AssignContainer(IAutomatonNodeContainer container)
        {

            current = container.CreateSink<TimeSpan>("Current");
            reference = container.CreateSink<TimeSpan>("Reference");
            cross = container.CreateSource<bool>("Crossed");
            elapsed = container.CreateSource<TimeSpan>("Overtime");
        }

        public void Evaluate()
        {
            // A current time of 12 s against a reference of 10 s gives 2 s. If the current time
            // equals the reference, the result is zero, so Crossed is false.
            TimeSpan el = current.Value - reference.Value;
            cross.Value = el.TotalMilliseconds > 0.0;
            // Negative differences are clamped so that Overtime never goes below zero.
            if (el.TotalMilliseconds < 0.0f)
            {
                el = TimeSpan.FromMilliseconds(0.0);
            }
            elapsed.Value = el;
        }

        public void Dispose()
        {

        }

    }



    [AutomatonNode(Name = "TimeSpan", Category = "Timing", SystemName = "flt.automaton.timing.timespan")]
    public class TimeSpanBuilderNode : IAutomatonNodeInstance
    {
        private GenericDataSinkPin<int> h;
        private GenericDataSinkPin<int> m;
        private GenericDataSinkPin<int> s;
        private GenericDataSinkPin<int> ms;

        private GenericDataSourcePin<TimeSpan> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            // The element type int is inferred from the default 0.
            h = container.CreateSink("Hours", 0);
            m = container.CreateSink("Minutes", 0);
            s = container.CreateSink("Seconds", 0);
            ms = container.CreateSink("Milliseconds", 0);
            output = (GenericDataSourcePin<TimeSpan>)container.PinFactory.CreateSource<TimeSpan>("Output");
            
        }

        public void Evaluate()
        {
            // The days component is 0. The TimeSpan constructor sums the components, so 90 minutes
            // becomes 1 h 30 min. It throws ArgumentOutOfRangeException if the total exceeds the
            // TimeSpan range.
            output.Value = new TimeSpan(0, h.Value, m.Value, s.Value, ms.Value);
        }

        public void Dispose()
        {

        }
    }
}
