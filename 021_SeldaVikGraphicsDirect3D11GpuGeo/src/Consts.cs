/*
 * String constants naming shader include files with the .fxh extension, one per kind of function
 * declaration, plus one header name; nothing here loads or reads them.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry   
{
    public static class Consts
    {
        public const string DisplaceFunctionDelaration = "displace_function_declaration.fxh";
        public const string OperatorFunctionDeclaration = "operator_function_declaration.fxh";
        public const string DirectionDuctionDeclaration = "direction_function_declaration.fxh";
        public const string PredicateFunctionDeclaration = "predicate_function_declaration.fxh";
        public const string PointSelectionFunctionDeclaration = "pointselection_function_declaration.fxh";

        /// <summary>
        /// Unlike the constants above, this value has no file extension.
        /// </summary>
        public const string DisplaceFunctionHeader = "displacefunction";
    }
}
