/*
 * Serves precompiled shader bytecode from a cache that is fully loaded up front. The constructor
 * reads a JSON index from shadercache\files.json, loads every referenced bytecode file from
 * shadercache\bytecode\, and pairs each with a descriptor rebuilt from the same index entry.
 * GetByteCode later finds a pair by descriptor equality, so no compilation happens at run time.
 */
namespace SeldaVik.DX11
{
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.IO;
    using System;
    using SharpDX;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class EmbeddedShaderBuilder : IShaderByteCodeBuilder
    {
        private List<ShaderCacheElement> descriptorList = new List<ShaderCacheElement>(32);
        private IFileSystem fs;

        public EmbeddedShaderBuilder(IFileSystem fs)
        {
            var path = $@"shadercache\";
            var path2 = $@"shadercache\bytecode\";
            string c = path + "files.json";

            this.fs = fs;

            // Each element of the JSON array becomes one ShaderCacheDTO, matched to its public
            // fields by name.
            var result = JsonConvert.DeserializeObject<List<ShaderCacheDTO>>(fs.LoadText(c));
            foreach (var item in result)
            {
                // CompiledEffectPath is relative to the bytecode folder; for example, "a.bin"
                // loads shadercache\bytecode\a.bin.
                var fullpath = $@"{path2}{item.CompiledEffectPath}";
                var bytecode = fs.LoadBytes(fullpath);
                descriptorList.Add(new ShaderCacheElement(new ShaderDescriptor(item.Path, item.ShaderType, item.EntryPoint, item.Defines), new ShaderByteCode(item.ShaderType, bytecode)));
            }
        }

        private class ShaderCacheElement
        {
            public readonly ShaderDescriptor descriptor;

            public readonly ShaderByteCode bytecode;

            public ShaderCacheElement(ShaderDescriptor descriptor, ShaderByteCode bytecode)
            {
                this.descriptor = descriptor;
                this.bytecode = bytecode;
            }
        }

        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            // A linear scan in index order, so if two entries compare equal the earlier one wins;
            // a descriptor with no match throws instead of returning null.
            for (int i = 0; i < descriptorList.Count; i++)
            {
                if (descriptorList[i].descriptor.IsEqual(shaderDescriptor))
                    return descriptorList[i].bytecode;
            }

            throw new InvalidOperationException("This shader was not registered in cache");
        }

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return shaderDescriptor.Path;
        }

        public class ShaderCacheDTO
        {
            public string CompiledEffectPath;
            public string Path;
            public ShaderByteCodeType ShaderType;
            public string EntryPoint;
            public SharpDX.Direct3D.ShaderMacro[] Defines;
        }
    }
}
