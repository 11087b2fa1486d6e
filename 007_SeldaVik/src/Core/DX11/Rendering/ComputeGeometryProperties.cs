/*
 * Settings for a geometry built on the GPU: the capacities of its vertex and index buffers,
 * optional color and UV streams, and an index. Every setter raises PropertyChanged only when the
 * new value differs from the stored one, so repeated sets of the same value cause no events. The
 * event carries empty EventArgs, so listeners have to read back whatever they need.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using SeldaVik.API;
	using SeldaVik.Core.Attributes;
	using System;
	
	public class ComputeGeometryProperties
	{
		private int maxvertexcount;
		private int maxindexcount;
		private bool enablecolor;
		private bool enableuv;
		private int index;
		[Name("Index")]
		public int Index
		{
			get { return this.index; }
			set
			{
				if (this.index != value)
				{
					this.index = value;
					this.RaisePropertyChanged();
				}
			}
		}
		[Name("Max Vertex Count")]
		public int MaxVertexCount
		{
			get { return this.maxvertexcount; }
			set
			{
				if (this.maxvertexcount != value)
				{
					this.maxvertexcount = value;
					this.RaisePropertyChanged();
				}
			}
		}
		[Name("Max Index Count")]
		public int MaxIndexCount
		{
			get { return this.maxindexcount; }
			set
			{
				if (this.maxindexcount != value)
				{
					this.maxindexcount = value;
					this.RaisePropertyChanged();
				}
			}
		}
		public bool EnableColor
		{
			get { return this.enablecolor; }
			set
			{
				if (this.enablecolor != value)
				{
					this.enablecolor = value;
					this.RaisePropertyChanged();
				}
			}
		}
		public bool EnableUV
		{
			get { return this.enableuv; }
			set
			{
				if (this.enableuv != value)
				{
					this.enableuv = value;
					this.RaisePropertyChanged();
				}
			}
		}		
		public event EventHandler PropertyChanged;
		public ComputeGeometryProperties()
		{
			// Both capacities default to 65536 entries, and color and UV start switched off.
			this.maxvertexcount = 65536;
			this.maxindexcount = 65536;
			this.enablecolor = false;
			this.enableuv = false;
		}
		private void RaisePropertyChanged()
		{
			// The null check avoids raising the event when nobody has subscribed.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new EventArgs());
			}
		}
	}
}
