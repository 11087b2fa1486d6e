/*
 * Script source text with a file extension and a template-reset call.
 */
namespace SeldaVik.Core.Serialization
{
    public interface IScriptContent
    {
        string Extension { get; }
        string Code { get; set; }

        void SetTemplateCode();
    }
}
