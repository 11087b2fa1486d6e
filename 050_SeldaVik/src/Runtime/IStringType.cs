using System;
using System.Linq;

namespace SeldaVik.Runtime
{
    public interface IStringType
    {
        /// <summary>
        /// Current string type; SetType changes it.
        /// </summary>
        StringType StringType { get; }

        /// <summary>
        /// Changes the type. Re-render may be needed for reactive UI editors.
        /// </summary>
        /// <param name="type"></param>
        void SetType(StringType type);

        /// <summary>
        /// Gets a list of keys and values to choose from if the parameter 
        /// has StringType.Keyed enabled.
        /// </summary>
        Func<Tuple<string, string>[]> ChoicesSelector { get; set; }

        /// <summary>
        /// A filter string specifying displayed file types
        /// winexe - (*.exe)
        /// winmedia - (*.mp3; *.wav)
        /// winvideo - (*.mpg;*.mpeg;*.wmv)
        /// winpictures - (*.bmp; *.gif; *.jpeg; *.jpg; *.png)
        /// winimage - same filter as winpictures
        /// (http://msdn.microsoft.com/en-us/library/ee522473.aspx)
        /// </summary>
        string FileFilter { get; set; }
    }

    /// <summary>
    /// The member order fixes the numeric values, so new members belong at the end to keep stored
    /// values meaningful.
    /// </summary>
    public enum StringType
    {
        /// <summary>
        /// Simple usage text
        /// </summary>
        String,
        /// <summary>
        /// Triggers a file picker interface if the parameter is 
        /// a UI control 
        /// </summary>
        File,

        /// <summary>
        /// Triggers a save file dialog if the parameter 
        /// is a UI control.
        /// </summary>
        FileSave,

        /// <summary>
        /// Triggers a folder selection dialog if the parameter 
        /// is a UI control.
        /// </summary>
        Folder,

        /// <summary>
        /// Triggers multi-line string editing dialog 
        /// if the parameter is a UI control
        /// </summary>
        Multiline,

        /// <summary>
        /// Triggers a system font selection if the parameter is 
        /// a UI control
        /// </summary>
        Font,

        /// <summary>
        /// Will create a list interface in the UI if the parameter 
        /// is a UI control.
        /// </summary>
        Choice,


        /// <summary>
        /// The string value will be used as the key to a dictionary if this type is exposed
        /// as UI control. Generally the dictionary assigns keys to readable names, while the 
        /// manager node returns a programmatically usable value.
        /// </summary>
        KeyedChoice
    }
}
