/*
 * A string parameter tagged with a StringType that starts as String, plus a choices source and a
 * file filter.
 */
using System;

namespace SeldaVik.Graph.Interface
{
    using Runtime;
    using Runtime.Serialization;

    public class StringParameter : GenericParameter<string>, IStringType
    {
        public StringParameter(StringParameterConverter sp) : base(sp)
        {            
            this.StringType = StringType.String;
        }

        public StringType StringType { get; private set; }

        public Func<Tuple<string, string>[]> ChoicesSelector { get; set; }

        public string FileFilter { get; set; }

        public void SetType(StringType type)
        {
            this.StringType = type;
            // Changing the type clears any previous file filter.
            FileFilter = "";

        }
    }
}
