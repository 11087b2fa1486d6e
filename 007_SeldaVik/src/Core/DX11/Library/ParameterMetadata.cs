namespace SeldaVik.Core.DX11.Library
{
    //the metadata for the parameters of a function
    public class ParameterMetadata
    {
        //name of the variable in choice of the author
        public string VariableName;

        /// <summary>
        /// Plain public string fields; nothing here validates or parses them.
        /// </summary>
        public string Name;
        public string DataType;
        public string DefaultValue;
    }
}
