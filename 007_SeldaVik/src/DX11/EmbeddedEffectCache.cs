/*
 * Serves precompiled effects from the given file system. An index in files.json maps each shader
 * path to its compiled variants, and a lookup loads the bytecode of the first variant whose
 * defines match. Registering does nothing here, so the set of cached effects is fixed once the
 * constructor has run.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Utils;
using SeldaVik.Core.IO;
using Newtonsoft.Json;
using SharpDX.Direct3D;
using System.Collections.Generic;

namespace SeldaVik.DX11
{
    public class EmbeddedEffectCache : IEffectCache
    {
        string path;
        string bytecodepath;
        string filespath;
        IFileSystem fs;



        Dictionary<string, EffectFileCache> filecache = new Dictionary<string, EffectFileCache>();

        public EmbeddedEffectCache(IFileSystem fs)
        {
            this.fs = fs;
            path = "effectcache\\";
            bytecodepath = "effectcache\\bytecode\\";
            filespath = path + "files.json";

            // Without an index the cache stays empty and every lookup reports a miss.
            if (fs.Exists(filespath))
            {
                var jc = JsonConvert.DeserializeObject<List<EffectFileCache>>(fs.LoadText(filespath));
                foreach (var f in jc)
                {
                    // Dictionary.Add throws if the index lists the same shader path twice.
                    filecache.Add(f.ShaderPath, f);
                }
            }
        }
        public bool TryGetEffect(string path, ShaderMacro[] Defines, out DX11Effect effect)
        {
            if (!filecache.ContainsKey(path))
            {
                effect = null;
                return false;
            }

            var shl = filecache[path].Shaders;
            foreach (var sh in shl)
            {
                // The first matching variant wins, and the Defines array, null included, goes
                // straight to IsMatching.
                if (sh.IsMatching(Defines))
                {
                    var bytes = fs.LoadBytes(bytecodepath + sh.CompiledEffectPath);
                    effect =  DX11Effect.LoadFromByteCode (bytes);
                    return true;
                }
            }
            effect = null;
            return false;

        }

        public void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect)
        {
        }
    }
}
