/*
 * Plain data holder naming a library function and its parameters.
 */
namespace SeldaVik.Core.DX11.Library
{
    public class FunctionMetadata
    {
        public string LibraryName;
        public string FunctionName;
        public ParameterMetadata[] Parameters;
    }
}
