using System;
using SeldaVik.Runtime.Configuration;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Plugin;
using SeldaVik.Runtime.Registry;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.System;
using SeldaVik.Runtime.Transform;
using Zio;

namespace SeldaVik.Core.Application
{
    /// <summary>
    /// Sets whether a task runs at the begin or the end of a load.
    /// </summary>
    public enum LoadTaskOrder
    {
        Begin,
        End
    }

    public interface IProjectLoadTask
    {
        LoadTaskOrder TaskOrder { get; }
        /// <summary>
        /// The version is the file's format version.
        /// </summary>
        void Load(Project project, IFileSystem fileSystem, Version version);
    }
}
