using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Scripting
{
    /// <summary>
    /// IScriptEditor is used for editing script code.
    /// </summary>
    public interface IScriptEditor : IDisposable
    {
        /// <summary>
        /// Retrieves or sets the current script code.
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Enables or disables the edition of the code.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Returns a list of variables that the  Editor control wants to be hidden. Used by the C# editor to pass on reflection variables.
        /// </summary>
        IReadOnlyList<Tuple<string,float>> HiddenVariables { get; }

        /// <summary>
        /// Occurs when the save event of the script container is raised
        /// </summary>
        event EventHandler OnSave;

        /// <summary>
        /// Called when the script container has changed.
        /// </summary>
        /// <param name="results">The compiler results for error checking</param>
        void ApplyCompileResults(CompilerResults results);

        /// <summary>
        /// Sets the highlighting of the code using a string identifier.
        /// </summary>
        /// <param name="highlight">The string identifier to set the highlight to.</param>
        void SetHighlighter(string highlight);

        /// <summary>
        /// Finds an error and sets the caret to a certain position in the code.
        /// </summary>
        /// <param name="error">The error to find.</param>
        void FindError(CompilerError error);

        /// <summary>
        /// Sets the editor content to display script according to a template file.
        /// </summary>
        /// <param name="path">The path to the template</param>
        void SetTemplate(string path);

        /// <summary>
        /// Sets the editor content to display a set of script code.
        /// </summary>
        /// <param name="code">The code to be displayed.</param>
        void SetCode(string code);
    }

    /// <summary>
    /// Extended IScriptEditor that supports additional functionalilty for .Net assembly references
    /// </summary>
    public interface IExtendedScriptEditor : IScriptEditor
    {
        /// <summary>
        /// Adds an assembly reference string to the editor.
        /// </summary>
        void AttachReference(string reference);
    }

    /// <summary>
    /// This interface indicates that a script preprocessor is able to provide C# assembly references
    /// </summary>
    public interface IDotNetReferenceProvider
    {
        /// <summary>
        /// The cached list of assembly references
        /// </summary>
        IReadOnlyList<System.Reflection.Assembly> ReferenceAssemblies { get; }

        /// <summary>
        /// Gets rasied when the list has changed
        /// </summary>
        event EventHandler Changed;
    }
}
