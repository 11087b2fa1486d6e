#!/usr/bin/env python3
"""Writes the program's embedded shader cache (059_SeldaVikApp/shadercache: files.json and
bytecode/*.fxc, read by EmbeddedShaderBuilder) from the shader sources in 059_SeldaVikApp/data/fx.
Each entry is a [ShaderDescriptor] the player loads at start (014 DefaultShaders). The bytecode is
what the D3DCompiler stand-in keeps for a compile (see README.md): a marker, the profile, the entry
point and the source. Run from the repository root after changing one of these sources."""
import json, os

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "059_SeldaVikApp")
PROFILES = {"VertexShader": "vs_5_0", "PixelShader": "ps_5_0"}
ENTRIES = [
    ("/fx/base/VS//FullScreenTriangle.fx", "VS_Position", "VertexShader"),
    ("/fx/base/VS//FullScreenTriangle.fx", "VS_Position_UV", "VertexShader"),
    ("/fx/base/VS//FullScreenTriangle.fx", "VS_Position_UV_Transform", "VertexShader"),
    ("/fx/base/VS//TransformCamera.fx", "VS_Position", "VertexShader"),
    ("/fx/base/VS//TransformCamera.fx", "VS_Position_Texture", "VertexShader"),
    ("/fx/base/VS//TransformCamera.fx", "VS_Position_Texture_TransformUV", "VertexShader"),
    ("/fx/base/VS//TransformCamera.fx", "VS_Position_Color", "VertexShader"),
    ("/fx/base/VS//TransformCamera.fx", "VS_Position_Color_Texture", "VertexShader"),
    ("/fx/base/VS//TransformCamera_Position.fx", "VS_Object", "VertexShader"),
    ("/fx/base/PS//SolidColor.fx", "PS_Constant", "PixelShader"),
    ("/fx/base/PS//SolidColor.fx", "PS_Vertex_Constant_Multiply", "PixelShader"),
    ("/fx/base/PS//Textured.fx", "PS", "PixelShader"),
    ("/fx/base/PS//Textured.fx", "PS_Constant_Multiply", "PixelShader"),
    ("/fx/base/PS//Textured.fx", "PS_Vertex_Constant_Multiply", "PixelShader"),
    ("/fx/base/PS//TexturedPS_Load.fx", "PS", "PixelShader"),
    ("/fx/base/PS//TextureCube.fx", "PS", "PixelShader"),
]

def dotnet_string(text):
    """A string as .NET's BinaryWriter writes it: 7-bit encoded byte length, then UTF-8."""
    data = text.encode("utf-8")
    length, prefix = len(data), bytearray()
    while True:
        byte = length & 0x7F
        length >>= 7
        prefix.append(byte | (0x80 if length else 0))
        if not length:
            return bytes(prefix) + data

def main():
    bytecode_dir = os.path.join(ROOT, "shadercache", "bytecode")
    os.makedirs(bytecode_dir, exist_ok=True)
    files = []
    for path, entry, kind in ENTRIES:
        with open(os.path.join(ROOT, "data", path.lstrip("/").replace("//", "/")), encoding="utf-8") as f:
            source = f.read()
        name = path.lstrip("/").replace("//", "/").replace("/", "_")[:-3] + "_" + entry + ".fxc"
        with open(os.path.join(bytecode_dir, name), "wb") as f:
            f.write(dotnet_string("SDXHLSL1") + dotnet_string(PROFILES[kind]) + dotnet_string(entry) + dotnet_string(source))
        files.append({"CompiledEffectPath": name, "Path": path, "ShaderType": kind, "EntryPoint": entry, "Defines": None})
    with open(os.path.join(ROOT, "shadercache", "files.json"), "w") as f:
        json.dump(files, f, indent=1)
        f.write("\n")

if __name__ == "__main__":
    main()
