/*
 * Exposes a path picked through a file-open string property as a node output: the Constant
 * operator copies the Path field, empty by default, unchanged into its out parameter.
 */
using System.IO;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Constants
{
    [ServiceImporter]
    public class FileOpenConstant
    {
        [Property, StringType(Runtime.StringType.File)]
        public string Path = "";

        [Metadata("flt.library.collections.constants.fileopen", "FileOpen", "Constant", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public void Constant(out string output)
        {
            output = Path;
        }
    }
}
