/*
 * A connection between two pins, ordered into source and sink by pin direction, with a converter
 * taken from the sink when the sink supports one. It also carries drawing settings and a LinkStyle
 * whose changes raise LinkStyleChanged. Delete disconnects the pins in both directions, reversing
 * AbstractPatch.AddLink.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;

namespace SeldaVik.Core.Model.Graph
{
    public class Link : ILink
    {
        #region fields & pins

        private IPin source;
        private IPin sink;

        public bool PreferDashed;
        public bool DrawArrow;
        public float? CustomWidth;
        public Color4? Color;

        private LinkStyle linkStyle;

        #endregion fields & pins

        #region events
        public event EventHandler LinkStyleChanged;
        #endregion events

        public ITypeConverter Converter { get; private set; }

        public bool IsReadOnly { get; set; }



        #region  public api

        /// <summary>
        /// Defaults to Bezier from the constructor; LinkStyleChanged is raised only when the value
        /// actually changes.
        /// </summary>
        public LinkStyle LinkStyle
        {
            get
            {
                return linkStyle;
            }

            set
            {
                if (linkStyle == value)
                    return;
                linkStyle = value;
                if (LinkStyleChanged != null) LinkStyleChanged(this, new EventArgs());
            }
        }

        public IPin Source
        {
            get { return source; }
        }

        public IPin Sink
        {
            get { return sink; }
        }

        /// <summary>
        /// Each end is chosen by its own direction test. With pin1 a Sink and pin2 a Source, source
        /// is pin2 and sink is pin1, and swapping the arguments gives the same result. Converter
        /// stays null unless the sink's raw instance is ITypeConvertible.
        /// </summary>
        public Link(IPin pin1, IPin pin2)
        {
            source = pin1.Direction == PinDirection.Source ? pin1 : pin2;
            sink = pin1.Direction == PinDirection.Sink ? pin1 : pin2;
            linkStyle = LinkStyle.Bezier;
            var sinkInstance = sink.RawInstance;
            if (sinkInstance is ITypeConvertible)
                Converter = ((ITypeConvertible)sinkInstance).GetConverter(source.RawInstance);
        }

        public bool IsCollector()
        {
            return IsCollector(source) || IsCollector(sink);
        }

        /// <summary>
        /// Data pins never count as collectors. Any other pin is read as an EventPin, and its
        /// Collector flag is returned.
        /// </summary>
        public bool IsCollector(IPin p)
        {
            if (p.PinType == PinType.Data)
                return false;

            return ((EventPin)p).Collector;
        }
        #endregion public api

        #region internal methods

        public void Delete()
        {
            source.Disconnect(sink);
            sink.Disconnect(source);
        }
        #endregion internal methods
    }
}
