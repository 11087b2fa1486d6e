using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SeldaVik.Core;

namespace SeldaVik.Tests.Effects
{
    /// <summary>
    /// Points SeldaVikContext.DataPath at the program's data folder copied into the test output.
    /// The program reads it from App.config with {ExePath}, the folder of the entry assembly, which
    /// the test runner's domain doesn't have; so the configuration is set here once, before the
    /// effect and shader managers first read it.
    /// </summary>
    public static class ProgramDataFolder
    {
        public static void Use()
        {
            var field = typeof(SeldaVikContext).GetField("config", BindingFlags.NonPublic | BindingFlags.Static);
            if (field.GetValue(null) != null)
            {
                return;
            }
            var config = (FlareConfiguration)FormatterServices.GetUninitializedObject(typeof(FlareConfiguration));
            typeof(FlareConfiguration).GetField("datapath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(config, Path.Combine(Path.GetDirectoryName(typeof(ProgramDataFolder).Assembly.Location), "data"));
            field.SetValue(null, config);
        }
    }
}
