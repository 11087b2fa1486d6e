/*
 * Implements IScriptEditor with no behaviour: Code always reads as an empty string and ignores
 * writes, ReadOnly is always true, HiddenVariables is always empty, and each method does nothing.
 * OnSave is raised only through the protected RaiseSaved, so only a subclass can trigger it.
 */
using SeldaVik.Core;
using SeldaVik.Runtime.Scripting;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Scripting
{
    public class NullEditor : IScriptEditor
    {
        public string Code
        { 
            get
            {
                return "";
            }
            set
            { 
            }
        }

        public bool ReadOnly
        {
            get
            {
                return true;
            }
            set
            {
     
            }
        }

        public IReadOnlyList<Tuple<string, float>> HiddenVariables
        {
            get
            {
                // A new empty array is created on each read.
                return new Tuple<string, float>[0];
            }
        }

        public event EventHandler OnSave;

        protected void RaiseSaved()
        {
            if (OnSave != null)
                OnSave(this, new EventArgs());
        }

        public void ApplyCompileResults(CompilerResults results)
        {
        }

        public void Dispose()
        {
        }

        public void FindError(CompilerError error)
        {
        }

        public void SetCode(string code)
        {
        }

        public void SetHighlighter(string highlight)
        {
        }

        public void SetTemplate(string path)
        {
        }

        public void ShowEditor()
        {
        }
    }
}
