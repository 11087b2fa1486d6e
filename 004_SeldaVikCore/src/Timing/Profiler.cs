/*
 * Times delegates with a Stopwatch, returning the elapsed time of one action, or one timing per
 * action for several actions run in order.
 */
using System;
using System.Diagnostics;

namespace SeldaVik.Core.Timing
{
    public static class Profiler
    {
        /// <summary>Выполнение одного действия.</summary>
        /// <param name="actionToProfile">Действие для замера.</param>
        /// <returns>Затраченное время.</returns>
        public static TimeSpan Profile(Action actionToProfile)
        {
            var sw = Stopwatch.StartNew();
            // If the action throws, the exception propagates and no time is returned.
            actionToProfile();
            sw.Stop();

            return sw.Elapsed;
        }
        
        /// <summary>Выполнение последовательным вызовом действий.</summary>
        /// <param name="actions">Действия для замера.</param>
        /// <returns>Затраченное время для соответственных действий.</returns>
        public static TimeSpan[] Profile(params Action[] actions)
        {
            if (actions == null) throw new ArgumentNullException(nameof(actions));
            var sw = new Stopwatch();
            // An empty argument list yields an empty result array.
            var ret = new TimeSpan[actions.Length];
            for (int i = 0; i < actions.Length; i++)
            {
                // Restart zeroes the elapsed time, so each entry measures only its own action:
                // actions taking 2 ms and 3 ms give 2 ms and 3 ms, not 2 ms and 5 ms.
                sw.Restart();
                actions[i]();
                sw.Stop();
                ret[i] = sw.Elapsed;
            }
            return ret;
        }
    }
}
