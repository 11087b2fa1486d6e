/*
 * Loads a project, or a patch file into an existing patch, from a Zio file system. Both entry
 * points parse the patch file and read its Version, then run the Initial load tasks. They then
 * load clips, the patch content, the global layout and the timeline from fixed root paths, and
 * finish with the End load tasks. The same parsed version goes to both task phases, and the layout
 * is read after the patch so that its node ids can be found in the graph.
 */
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.DTO.ControlLayout;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Core.Serialization.Timeliner;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Zio;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Model.Graph;

namespace SeldaVik.Core.Engine
{
    public class ProjectLoader
    {
        private readonly ILogger logger;
        private readonly IVersionRenamer versionRenamer;
        private readonly IGlobalNodeLister nodeLister;
        /// <summary>
        /// Tasks run in two phases chosen by TaskOrder; this class runs only those marked Initial
        /// or End.
        /// </summary>
        private readonly IReadOnlyList<IProjectLoadTask> loadTasks;
        public readonly Project project;
        private readonly ISystemNotification systemNotifications;

        /// <summary>
        /// Only project, logger, versionRenamer and nodeLister are rejected when null; loadTasks is
        /// iterated by both load methods, and systemNotifications is passed on to patch loading.
        /// </summary>
        public ProjectLoader(Project project, IGlobalNodeLister nodeLister, ILogger logger, IVersionRenamer versionRenamer, IReadOnlyList<IProjectLoadTask> loadTasks,ISystemNotification systemNotifications)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (versionRenamer == null)
                throw new ArgumentNullException(nameof(versionRenamer));
            if (nodeLister == null)
                throw new ArgumentNullException(nameof(nodeLister));

            this.project = project;
            this.logger = logger;
            this.versionRenamer = versionRenamer;
            this.nodeLister = nodeLister;
            this.loadTasks = loadTasks;
            this.systemNotifications = systemNotifications;
        }

        /// <summary>
        /// rootPath becomes the project's ProjectPath and may be null; path names the patch file
        /// inside fileSytem. Version.Parse throws on a missing or malformed Version before any task
        /// runs.
        /// </summary>
        public void Load(IFileSystem fileSytem, string path, string rootPath = null,string mergedAssemblyName = null)
        {
            project.ProjectPath = rootPath;
            var dto = LoadPatch(fileSytem, path);
            var loadedversion =  Version.Parse(dto.Version);

            foreach(var task  in loadTasks)
            {
                if (task.TaskOrder == Application.LoadTaskOrder.Initial)
                {
                    task.Load(project,  fileSytem, loadedversion);
                }
            }

            this.logger.Log(NotificationSeverity.Info, "Loading clips");
            LoadClips(fileSytem, logger);

            this.logger.Log(NotificationSeverity.Info, "Loading root patch");

             // The root patch is cast to AbstractPatch, which PatchLoader.LoadPatch requires. Its
             // nodes must exist before LoadGlobalLayout runs, because that step looks them up by
             // id and skips ids it cannot find.
             dto.LoadPatch((AbstractPatch)project.MainGraph.RootPatch, project, nodeLister, versionRenamer, logger,systemNotifications ,fileSytem, mergedAssemblyName);
            this.logger.Log(NotificationSeverity.Info, "Loading ui layout ");

            LoadGlobalLayout(fileSytem, logger);

            this.logger.Log(NotificationSeverity.Info, "Loading timeline");
            LoadTimeline(fileSytem, logger,true, versionRenamer);

            foreach (var task in loadTasks)
            {
                if (task.TaskOrder == LoadTaskOrder.End)
                {
                    task.Load(project, fileSytem, loadedversion);
                }
            }
        }

        /// <summary>
        /// Creates a node of type systemName named name, with id uid, at location inside
        /// currentPatch and with no parameters or pins. It then fills the patch that this node
        /// wraps from the file at path. The task phases and the clip, layout and timeline steps run
        /// around this in the same order as in Load, but the timeline gets clear false.
        /// </summary>
        public SeldaVik.Core.Model.Graph.Node LoadInPatch(IFileSystem fileSytem, string name, string path, IPatch currentPatch, SharpDX.Vector2 location, Guid uid, string systemName, string mergedAssemblyName)
        {
            var dto = LoadPatch(fileSytem, path);
            var loadedversion = Version.Parse(dto.Version);
            foreach (var task in loadTasks)
            {
                if (task.TaskOrder == LoadTaskOrder.Initial)
                {
                    task.Load(project,  fileSytem, loadedversion);
                }
            }
            // These are empty arrays rather than null because LoadParameters enumerates Params
            // without a null check, and applyParameters is true below.
            var nodeDto = new NodeDTO()
            {
                Name = name,
                SystemName = systemName,
                Id = uid,
                X = (int)location.X,
                Y = (int)location.Y,
                Params = new ParameterDTO[0],
                Pins = new ParameterDTO[0]
            };
            var node  = nodeDto.LoadNode((AbstractPatch)currentPatch, project, nodeLister, fileSytem, true,mergedAssemblyName);
            LoadClips(fileSytem, logger);
            this.logger.Log(NotificationSeverity.Info, "Loading patch");
            dto.LoadPatch((AbstractPatch)node.AsPatch.Patch, project, nodeLister, versionRenamer, logger,systemNotifications, fileSytem, mergedAssemblyName);
            LoadGlobalLayout(fileSytem, logger);
            this.logger.Log(NotificationSeverity.Info, "Loading timeline");
            LoadTimeline(fileSytem, logger,false, versionRenamer);

            foreach (var task in loadTasks)
            {
                if (task.TaskOrder == LoadTaskOrder.End)
                {
                    task.Load(project,  fileSytem, loadedversion);
                }
            }

            return node;
        }

        /// <summary>
        /// Clips, layout and timeline are each optional: when the file at the file system root is
        /// missing, that step is skipped without logging.
        /// </summary>
        private void LoadClips(IFileSystem fs, ILogger logger)
        {
            string path = "/clips.json";
            if (fs.FileExists(path))
            {
                
                TimelineLoader.Load(fs.ReadAllText(path), project.Clips, project, logger);
            }
        }

        private void LoadGlobalLayout(IFileSystem fs, ILogger logger)
        {
            string path = "/globallayout.json";
            if (fs.FileExists(path))
            {
                // Json.NET maps the file onto ControlLayoutDTO's public fields, and the result is
                // applied to the main layout against the whole main graph.
                var dto = JsonConvert.DeserializeObject<ControlLayoutDTO>(fs.ReadAllText(path));
                project.GlobalLayout.MainLayout.LoadLayout(project.MainGraph, dto);
            }
        }

        private void LoadTimeline(IFileSystem fs, ILogger logger,bool clear, IVersionRenamer versionRenamer)
        {
            string path = "/timeline.json";
            if (fs.FileExists(path))
            {
                TimelineLoader.Load(fs.ReadAllText(path), project.Timeline, project, logger, clear, versionRenamer);
            }
        }

        private PatchDTO LoadPatch(IFileSystem fs, string path)
        {
            // Unlike the optional files above, the patch file is read without an existence check.
            return PatchDTO.LoadFromString(fs.ReadAllText(path));
        }
    }
}
