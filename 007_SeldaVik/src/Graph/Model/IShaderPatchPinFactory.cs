/*
 * Two pin factories for patches: the shader one creates named generic source and sink pins of any
 * type, while the texture one creates only texture and matrix pins.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Graph.Model
{
    public interface IShaderPatchPinFactory : IPinFactory
    {
        GenericDataSourcePin<T> CreateGenericSourcePin<T>(string name);

        GenericDataSinkPin<T> CreateGenericSinkPin<T>(string name);
    }
}
namespace SeldaVik.Graph.Model
{
    /// <summary>
    /// Fixes the pin types to IDxTexture2D and SharpDX Matrix instead of taking a type parameter.
    /// </summary>
    public interface ITexturePatchPinFactory : IPinFactory
    {
        
        GenericDataSourcePin<IDxTexture2D> CreateTextureSourcePin(string name);

        GenericDataSinkPin<IDxTexture2D> CreateTextureSinkPin(string name);


        GenericDataSourcePin<SharpDX.Matrix> CreateMatrixSourcePin(string name);

        GenericDataSinkPin<SharpDX.Matrix> CreateMatrixSinkPin(string name);
    }
}
