/*
 * Exposes a font name set through a font string property as a node output: the Constant operator
 * copies the Font field, empty by default, into its out parameter.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Constants
{
    [ServiceImporter]
    public class FontConstant
    {
        [Property, StringType(Runtime.StringType.Font)]
        public string Font = "";

        [Metadata("flt.library.collections.constants.font", "Font", "Constant", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public void Constant(out string output)
        {
            output = Font;
        }
    }
}
