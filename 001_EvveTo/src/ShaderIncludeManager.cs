/*
 * Resolves shader include requests from resources embedded in the executing assembly. It tries a
 * fixed includes prefix first and BasePath second, and returns null when neither resource exists.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using System.IO;

namespace EvveTo
{
    public class ShaderIncludeManager : CallbackBase, Include
    {
        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

        public string BasePath { private get; set; }

        /// <summary>
        /// Open can return null, so Close accepts a null stream and does nothing with it.
        /// </summary>
        public void Close(Stream stream)
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            System.IO.Stream incstream = null;

            string iname = "EvveTo.Shaders.src.includes." + fileName;

            incstream = assembly.GetManifestResourceStream(iname);
            if (incstream == null)
            {
                // The fallback name is BasePath and the file name joined by a dot.
                iname = BasePath + "." + fileName;
                incstream = assembly.GetManifestResourceStream(iname);

            }


            return incstream;
        }
    }
}
