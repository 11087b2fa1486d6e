/*
 * Wraps a ShaderBuilder with a cache kept in a separate file system. Compiled bytes go to files
 * under /bytecode/, and an index at /files.json records each entry's descriptor, its bytecode file
 * name and the source's last write time. The constructor loads the index and every listed bytecode
 * file. GetByteCode returns a cached entry unless the source is newer; otherwise it compiles,
 * stores the bytes, rewrites the whole index and returns the result. The two functions passed to
 * the constructor write and parse the index, so their formats must agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SeldaVik.Core.Graphics;

using SharpDX.Direct3D;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Caches shaders in a virtual file system
    /// </summary>
    /// <remarks>
    /// This is not a final solution, only for initial testing
    /// </remarks>
    public class VFSCachedShaderBuilder : IShaderByteCodeBuilder
    {
        private ShaderBuilder shaderBuilder;
        private IFileSystem cacheFileSystem;
        private readonly ILogger logger;
        /// <summary>
        /// Called with the whole entry list and false each time the index is rewritten.
        /// </summary>
        public Func<List<ShaderCacheDTO>, bool, string> serializeAction;

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return this.shaderBuilder.ResolveShaderPath(shaderDescriptor);
        }

        /// <summary>
        /// Entries in load or insertion order. A recompiled entry replaces the old one at the same
        /// index instead of being appended.
        /// </summary>
        public List<ShaderCacheElement> descriptorList = new List<ShaderCacheElement>(32);

        public VFSCachedShaderBuilder(ILogger logger, IFileSystem cacheFileSystem, ShaderBuilder shaderBuilder, Func<List<ShaderCacheDTO>, bool, string> serializeAction, Func<string, List<ShaderCacheDTO>> deSerializeAction)
        {
            if (shaderBuilder is null) throw new ArgumentNullException(nameof(shaderBuilder));

            if (logger is null) throw new ArgumentNullException(nameof(logger));

            this.shaderBuilder = shaderBuilder;
            this.cacheFileSystem = cacheFileSystem;

            this.serializeAction = serializeAction;

            this.logger = logger;

            // Without an index the cache starts empty. When an index exists, every listed bytecode
            // file is read here, so construction cost grows with the size of the cache.
            if (cacheFileSystem.FileExists("/files.json"))
            {
                var jsonText = cacheFileSystem.ReadAllText("/files.json");

                var deserializedList = deSerializeAction(jsonText);

                foreach (var item in deserializedList)
                {
                    var bytecodePath = "/bytecode/" + item.CompiledEffectPath;

                    var bytes = cacheFileSystem.ReadAllBytes(bytecodePath);

                    this.descriptorList.Add(new ShaderCacheElement(item.CompiledEffectPath, new ShaderDescriptor(item.Path, item.ShaderType, item.EntryPoint, item.Defines),
                        new ShaderByteCode(item.ShaderType, bytes), item.LastWriteTime));
                }
            }
        }

        public void Clear()
        {
            this.descriptorList.Clear();
        }

        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            int deleteIndex = -1;
            // For a match whose source file is newer than the recorded time, deleteIndex marks the
            // entry for replacement. For example, recorded 10:00 and file written 10:05 means the
            // shader is recompiled. Otherwise the match is flagged in use and returned.
            for (int i = 0; i < this.descriptorList.Count; i++)
            {
                if (this.descriptorList[i].descriptor.IsEqual(shaderDescriptor))
                {
                    if(this.shaderBuilder.GetLastWriteTime(shaderDescriptor) > this.descriptorList[i].LastWriteTime)
                    {
                        deleteIndex = i;

                        this.logger.Log(NotificationSeverity.Info, "Found more recent version of shader, recompiling : " + shaderDescriptor.Path);
                        break;
                    }

                    if (this.descriptorList[i].bytecode == null)
                    {
                        deleteIndex = i;
                        break;
                    }

                    this.descriptorList[i].IsInUse = true;

                    return this.descriptorList[i].bytecode;
                }
            }

            if(deleteIndex > -1 && this.descriptorList[deleteIndex].bytecode == null)
            {
                var oldDescriptor = this.descriptorList[deleteIndex];

                var bytecodePath = "/bytecode/" + oldDescriptor.compiledEffectPath;

                var bytes = cacheFileSystem.ReadAllBytes(bytecodePath);

                this.descriptorList[deleteIndex] = new ShaderCacheElement(oldDescriptor.compiledEffectPath, oldDescriptor.descriptor, 
                    new ShaderByteCode(oldDescriptor.descriptor.ShaderType, bytes), oldDescriptor.LastWriteTime);
            }

            try
            {
                var byteCode = this.shaderBuilder.GetByteCode(shaderDescriptor);

                // A new entry gets a GUID-based name ending in .fxc. A replaced entry keeps its
                // old name, so its bytecode file is overwritten.
                var effectName = Guid.NewGuid().ToString() + ".fxc";

                if(deleteIndex != -1)
                {
                    effectName = this.descriptorList[deleteIndex].compiledEffectPath;
                }

                // The write time is read after compiling, and later calls compare the source file
                // against this value.
                var lastWriteTime = this.shaderBuilder.GetLastWriteTime(shaderDescriptor);

                var toAdd = new ShaderCacheElement(effectName, shaderDescriptor, byteCode, lastWriteTime);

                toAdd.IsInUse = true;

                if (deleteIndex == -1)
                {
                    this.descriptorList.Add(toAdd);
                }
                else
                {
                    this.descriptorList[deleteIndex] = toAdd;
                }

                if (!cacheFileSystem.DirectoryExists("/bytecode/"))
                {
                    cacheFileSystem.CreateDirectory("/bytecode/");
                }

                cacheFileSystem.WriteAllBytes("/bytecode/" + effectName, byteCode.Data);

                // The whole index is rebuilt from every entry, not only the new one, so after this
                // write /files.json lists the same entries as the in-memory list.
                var json = this.serializeAction(this.descriptorList.Select(dl => dl.ToElement()).ToList(), false);

                cacheFileSystem.WriteAllText("/files.json", json);

                return byteCode;

            }
            catch (Exception ex)
            {
                // Any failure, whether from compiling or from writing the cache, is logged and
                // returned as null, so callers get null instead of a ShaderCompilationException.
                this.logger.Log(NotificationSeverity.Error, "Failed to compile shader");
                this.logger.Log(NotificationSeverity.Error, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// One in-memory cache entry: the bytecode file name, the descriptor, the loaded bytes and
        /// the source write time they were compiled from. GetByteCode sets IsInUse when it serves
        /// or creates the entry.
        /// </summary>
        public class ShaderCacheElement
        {
            public readonly string compiledEffectPath;
            public readonly ShaderDescriptor descriptor;
            public readonly ShaderByteCode bytecode;

            public readonly DateTime LastWriteTime;

            public bool IsInUse;

            public ShaderCacheElement(string compiledEffectPath, ShaderDescriptor descriptor, ShaderByteCode bytecode, DateTime lastWriteTime)
            {
                this.compiledEffectPath = compiledEffectPath;
                this.descriptor = descriptor;
                this.bytecode = bytecode;
                this.LastWriteTime = lastWriteTime;
                this.IsInUse = false;
            }

            /// <summary>
            /// Builds the persisted record. The bytes are left out because they live in their own
            /// file, named by CompiledEffectPath.
            /// </summary>
            public ShaderCacheDTO ToElement()
            {
                return new ShaderCacheDTO()
                {
                    CompiledEffectPath = this.compiledEffectPath,
                    Defines = this.descriptor.Defines,
                    EntryPoint = this.descriptor.EntryPoint,
                    Path = this.descriptor.Path,
                    ShaderType = this.descriptor.ShaderType,
                    LastWriteTime = this.LastWriteTime
                };
            }
        }

        /// <summary>
        /// Record for one /files.json entry. The constructor rebuilds a descriptor from Path,
        /// ShaderType, EntryPoint and Defines, and reads the bytes from /bytecode/ plus
        /// CompiledEffectPath.
        /// </summary>
        public class ShaderCacheDTO
        {
            public string CompiledEffectPath;

            public string Path;

            public ShaderByteCodeType ShaderType;

            public string EntryPoint;

            public ShaderMacro[] Defines;

            public DateTime LastWriteTime;
        }
    }
}
