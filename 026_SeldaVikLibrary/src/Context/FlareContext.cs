/*
 * Exposes the injected IFlareContext clock as three graph nodes: the global time, the elapsed span
 * of the last frame, and the global time in seconds as a float. Each call reads the context again,
 * so nothing is cached here.
 */
using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Context
{
    [ServiceImporter]
    public class FlareContext
    {
        /// <summary>
        /// Supplied through the constructor; every method reads from it on each call.
        /// </summary>
        private readonly IFlareContext flareContext;

        public FlareContext(IFlareContext flareContext)
        {
            this.flareContext = flareContext;
        }

        [Metadata("flt.library.base.flareContext.currenttime", "Time", "System",
            SubCategory = "Context",
            Author = @"Seldavik",
            Help = "Gets time from flare context global clock")]
        [Operator(false)]
        public TimeSpan Time()
        {
            return flareContext.Time;
        }

        [Metadata("flt.library.base.flareContext.elapsed", "Elapsed", "System",
            SubCategory = "Context",
            Author = @"Seldavik",
            Help = "Gets elapsed time for last frame")]
        [Operator(false)]
        public TimeSpan Elapsed()
        {
            return flareContext.Elapsed;
        }

        [Metadata("flt.library.base.flareContext.currenttimeseconds", "TotalSeconds", "System",
            SubCategory = "Context",
            Author = @"Seldavik",
            Help = "Gets time from flare context global clock")]
        [Operator(false)]
        public float TimeSeconds()
        {
            // TotalSeconds is a double, and the cast to float keeps about seven significant
            // digits; e.g. 3600.123456 s becomes roughly 3600.1235.
            return (float)flareContext.Time.TotalSeconds;
        }
    }
}
