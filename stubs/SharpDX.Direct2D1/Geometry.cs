// Stand-in for SharpDX.Direct2D1's geometries (see README.md): a path geometry keeps the factory
// and the figures its sink was given; nothing is tessellated or drawn.
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;

namespace SharpDX.Direct2D1
{
    public enum FigureBegin { Filled = 0, Hollow = 1 }

    public enum FigureEnd { Open = 0, Closed = 1 }

    public struct QuadraticBezierSegment
    {
        public RawVector2 Point1;
        public RawVector2 Point2;
    }

    public struct BezierSegment
    {
        public RawVector2 Point1;
        public RawVector2 Point2;
        public RawVector2 Point3;
    }

    public class Geometry : SharpDX.DXGI.StandInObject
    {
        protected Geometry(Factory factory)
        {
            Factory = factory;
        }

        public Factory Factory { get; private set; }
    }

    public class PathGeometry : Geometry
    {
        private readonly List<List<object>> figures = new List<List<object>>();

        public PathGeometry(Factory factory) : base(factory) { }

        /// <summary>The figures closed so far, each as its start point and segments in order.</summary>
        internal List<List<object>> Figures { get { return figures; } }

        public int FigureCount { get { return figures.Count; } }

        /// <summary>The segments of all figures, their start points not counted.</summary>
        public int SegmentCount
        {
            get
            {
                int count = 0;
                foreach (var figure in figures)
                {
                    count += figure.Count - 1;
                }
                return count;
            }
        }

        public GeometrySink Open()
        {
            return new GeometrySink(this);
        }
    }

    public class GeometrySink : SharpDX.DXGI.StandInObject
    {
        private readonly PathGeometry geometry;
        private List<object> figure;

        internal GeometrySink(PathGeometry geometry)
        {
            this.geometry = geometry;
        }

        public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
        {
            // A figure still open is dropped without error, and the begin option is ignored;
            // Direct2D instead puts the sink in an error state that its Close reports.
            figure = new List<object> { startPoint };
        }

        public void AddLine(RawVector2 point)
        {
            Segment(point);
        }

        public void AddQuadraticBezier(QuadraticBezierSegment bezier)
        {
            Segment(bezier);
        }

        public void AddBezier(BezierSegment bezier)
        {
            Segment(bezier);
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            // Throws at once here, where Direct2D records the error and reports it from the sink's
            // Close.
            if (figure == null)
            {
                throw new InvalidOperationException("EndFigure without BeginFigure");
            }
            geometry.Figures.Add(figure);
            figure = null;
        }

        private void Segment(object segment)
        {
            if (figure == null)
            {
                throw new InvalidOperationException("Segment outside a figure");
            }
            figure.Add(segment);
        }
    }
}
