/*
 * Defines effect-cache implementations and the data records used to cache compiled effect files.
 * Both IEffectCache implementations here report a miss on every lookup and discard registrations.
 * EffectFileCache groups EffectFileCacheElement records by shader path, and each record can test
 * whether a define list matches its own.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Utils
{
    /// <summary>
    /// Null-object cache: every TryGetEffect returns false with a null effect, and
    /// RegisterFileEffect does nothing.
    /// </summary>
    public class EmptyEffectCache:IEffectCache
    {
        public bool TryGetEffect(string path, ShaderMacro[] Defines, out DX11Effect effect)
        {
            effect = null;
            return false;            
        }

        public void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect)
        {            
        }
    }

    /// <summary>
    /// As with EmptyEffectCache, every lookup misses and registrations are ignored.
    /// </summary>
    public class MemoryEffectCache : IEffectCache
    {
        private Dictionary<string, EffectFileCache> filecache = new Dictionary<string, EffectFileCache>();

        public bool TryGetEffect(string path, ShaderMacro[] Defines, out DX11Effect effect)
        {
            effect = null;
            return false;
        }

        public void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect)
        {
         
        }
    }
    public class EffectFileCache
    {
        public EffectFileCache()
        {
            Shaders = new List<EffectFileCacheElement>();
        }
        public EffectFileCache(string path)
        {
            ShaderPath = path;
            Shaders = new List<EffectFileCacheElement>();
        }
        public string ShaderPath { get; set; }
        public List<EffectFileCacheElement> Shaders { get; set; }

    }

    public class EffectFileCacheElement
    {
        public string ShaderPath { get; set; }
        /// <summary>
        /// Stored rather than derived from Defines; IsMatching relies on this flag instead of
        /// inspecting Defines.
        /// </summary>
        public bool HasDefines { get; set; }
        public ShaderMacro[] Defines { get; set; }
        public string CompiledEffectPath { get; set; }

        /// <summary>
        /// Unlike ShaderFileCacheElement, only null counts as no defines. An empty incoming array
        /// is treated as having defines, and then counts and entries are compared without regard to
        /// order.
        /// </summary>
        public bool IsMatching(ShaderMacro[] defines)
        {
            bool hasDefines = defines != null;

            if (this.HasDefines == false && hasDefines == false) return true;
            if (this.HasDefines != hasDefines) return false;
            if (defines.Length != this.Defines.Length) return false;

            for (int i = 0; i < defines.Length; i++)
            {
                bool hasmatch = false;
                foreach (var vs in this.Defines)
                {
                    if (vs.Name == defines[i].Name && vs.Definition == defines[i].Definition)
                    {
                        hasmatch = true;
                    }
                }
                if (hasmatch == false)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Record tying a node id to a shader path, its defines and the compiled effect file.
    /// </summary>
    public class EffectHostCacheElement
    {
        public string NodeId { get; set; }
        public string ShaderPath { get; set; }
        public ShaderMacro[] Defines { get; set; }
        public string CompiledEffectPath { get; set; }
    }
}
