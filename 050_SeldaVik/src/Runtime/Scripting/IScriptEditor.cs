using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Scripting
{
    public interface IExtendedScriptEditor : IScriptEditor, IDisposable
    {
        /// <summary>
        /// Adds a reference to the code via a semicolon separated list.
        /// </summary>
        /// <param name="reference"></param>
        void AttachReference(string reference);
    }

    /// <summary>
    /// Interface is supposed to capture the API for implementations of code editors 
    /// in programmatically autocompiled containers.
    /// </summary>
    public interface IScriptEditor : IDisposable
    {
        /// <summary>
        /// Will attach a code-template to the editor. This will be automatically concatenated 
        /// with the given <see cref="Code"/> property of the editor.
        /// </summary>
        /// <param name="path">the path on disk.</param>
        void SetTemplate(string path);


        /// <summary>
        /// SetCode and the Code setter both replace the editor text.
        /// </summary>
        void SetCode(string code);


        void SetHighlighter(string highlight);

        string Code { get; set; }

        /// <summary>
        /// Takes CodeDom compiler results so errors can be shown in the editor.
        /// </summary>
        void ApplyCompileResults(CompilerResults results);

        /// <summary>
        /// Raised when the user saves the code.
        /// </summary>
        event EventHandler OnSave;

        /// <summary>
        /// When ReadOnly is true the editor blocks user edits.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Returns a list of variables that has been declared in  the type 
        /// system before the user defined code templated. Will mostly be used 
        /// at the tool layer.
        /// </summary>
        IReadOnlyList<Tuple<string, float>> HiddenVariables { get; }

        /// <summary>
        /// The editor must identify the error and focus it on the code area
        /// </summary>
        /// <param name="error"></param>
        void FindError(CompilerError error);

        /// <summary>
        /// Brings the editor's window up for the user.
        /// </summary>
        void ShowEditor();
    }
}
