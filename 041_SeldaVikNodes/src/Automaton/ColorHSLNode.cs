/*
 * Automaton node that builds a Color4 from hue, saturation, brightness and alpha. AssignContainer
 * creates four float sinks and one Color4 source, and each Evaluate reads all four sinks and
 * writes the ColorSpaces.HSLToRGB result to the source.
 */
#pragma warning disable 1591

using System;
using SharpDX;

using SeldaVik.Nodes;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;

using SeldaVik.Scripting;

namespace SeldaVik.Nodes.Automaton
{

    [AutomatonNodeAttribute(Name = "HSL", Category = "Color", SystemName = "flt.automaton.Color.HSL")]
    public class ColorHSLNode : IAutomatonNodeInstance
    {
        #region fields & pins

        GenericDataSinkPin<float> h;
        GenericDataSinkPin<float> s;
        GenericDataSinkPin<float> l;
        GenericDataSinkPin<float> a;
        GenericDataSourcePin<Color4> output;

        #endregion fields & pins


        #region INodeInstance implementation

        public void AssignContainer(SeldaVik.Graph.Interface.IAutomatonNodeContainer container)
        {
            h = container.CreateSink<float>("Hue");
            s = container.CreateSink<float>("Saturation");
            // Brightness and Alpha default to 1, while Hue and Saturation are created with no
            // default given, so an unconnected node still passes 1 for brightness and alpha.
            l = container.CreateSink<float>("Brightness", 1f);
            a = container.CreateSink<float>("Alpha", 1f);

            // The cast lets Evaluate set Value directly, and it throws if the factory returns a
            // different pin type.
            output = (GenericDataSourcePin<Color4>)container.PinFactory.CreateSource<Color4>("Output");

        }

        public void Evaluate()
        {
            // Inputs are passed straight through with no clamping here, so any range handling
            // rests with ColorSpaces.HSLToRGB.
            output.Value = ColorSpaces.HSLToRGB(h.Value, s.Value, l.Value, a.Value);
        }

        #endregion


        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

    }
}
