/*
 * Exposes text entered through a multiline string property as a node output: the Constant operator
 * copies the Text field, empty by default, unchanged into its out parameter.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Constants
{
    [ServiceImporter]
    public class MultilineTextConstant
    {
        [Property, StringType(Runtime.StringType.Multiline)]
        public string Text = "";

        [Metadata("flt.library.collections.constants.multiline", "Multiline", "Constant", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public void Constant(out string output)
        {
            output = Text;
        }
    }
}
