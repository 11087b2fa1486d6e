/*
 * Contract for a step run against a project with its file system and a version; TaskOrder picks
 * one of two phases.
 */
using System;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using Zio;

namespace SeldaVik.Core.Application
{
    public enum LoadTaskOrder
    {
        Initial,
        End
    }

    public interface IProjectLoadTask
    {
        LoadTaskOrder TaskOrder { get; }
        void Load(Project project, IFileSystem fileSystem, Version version);
    }
}
