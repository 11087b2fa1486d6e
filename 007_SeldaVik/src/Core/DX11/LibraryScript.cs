
/*
 * Wraps an IScriptEditor as HLSL library source with a fixed ".fx" extension. The editor's OnSave
 * event is forwarded as Changed, and assigning Code writes into the editor and then raises Changed
 * followed by OnCodeChanged. SetAsClient decides whether this instance owns an editor and only
 * then sets HLSL highlighting. Dispose passes disposal on to the editor.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Core.DX11
{
    public class LibraryScript
    {
        public LibraryScript(IScriptEditor editor)
        {
            // The OnSave subscription is made here, so editor must not be null.
            this.editor = editor;
            this.editor.OnSave += new EventHandler(editor_OnSave);
        }

        IScriptEditor editor;
        bool haseditor = false;


        bool _lastcompileresult;
        public bool LastCompileResult
        {
            get { return _lastcompileresult; }
            private set { _lastcompileresult = value; }
        }

        private string name;

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
            }
        }

        public void SetTemplateCode()
        {
        }


        #region Editor

        public IScriptEditor Editor
        {
            get { return this.editor; }
        }

        public void ShowWindow()
        {
            this.editor.ShowEditor();
        }

        public event EventHandler Changed;

        #endregion

        #region GenericObjectLink

        public void Dispose()
        {
            if (editor != null)
                this.editor.Dispose();
        }

        public void SetAsClient(bool client)
        {
            // A client gets no editor highlighting; only a non-client sets the "HLSL" highlighter.
            this.haseditor = !client;
            if (this.haseditor)
            {
                editor.SetHighlighter("HLSL");
            }
        }



        #endregion

        #region Editor evenst

        //invalidate request

        void editor_OnSave(object sender, EventArgs e)
        {
            // Raised both for real editor saves and from the Code setter.
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        #endregion



        public string Extension
        {
            get { return ".fx"; }
        }

        public string Code
        {
            get
            {
                return this.editor.Code;
            }
            set
            {
                // The editor holds the code, so the getter and setter always go through it.
                this.editor.Code = value;
                // Changed is raised before OnCodeChanged, so Changed subscribers run first after a
                // programmatic assignment.
                this.editor_OnSave(this, new EventArgs());
                if (this.OnCodeChanged != null)
                    this.OnCodeChanged(this, new EventArgs());
            }
        }

        public event EventHandler OnCodeChanged;
    }
}
