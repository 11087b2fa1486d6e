/*
 * Two operators turn disc parameters into DiscAppenderDelegate callbacks, which a disc renderer
 * invokes to add DiscDescriptor records to its DiscAppender. Each class keeps its descriptors in a
 * field and returns its own Apply method. The records appended are therefore whatever the most
 * recent This call stored, not a copy taken when the delegate was returned.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter()]
	public class SingleDiscAppender
	{

		/// <summary>
		/// Overwritten in place by each This call; Apply appends it by reference.
		/// </summary>
		DiscDescriptor descriptor;
		[Metadata("flt.library.graphics.direct3d11.layers.discdescriptor", "DiscDescriptor", "Geometry", SubCategory = "", Author = "jdoe", Help = "")]
		[Operator(false)]
		public DiscAppenderDelegate This(
			[ViewportTool(ViewportToolType.Translate)] Vector3 position, 
			[DefaultAttribute(1f)] float scale,
			[DefaultAttribute(1f)] float cycles,
			float innerRadius,
			float phase,
			[DefaultAttribute(32)] int resolution,
			int colorID,
			float clipValue)
		{
			descriptor.Position = position;

			descriptor.cycles = cycles;
			descriptor.innerradius = innerRadius;
			descriptor.phase = phase;
			descriptor.resolution = resolution;
			descriptor.Scale = scale;
			descriptor.ColorID = colorID;
			descriptor.clipValue = clipValue;

			return Apply;
		}

		void Apply(DiscAppender appender)
		{
			appender.Append(ref descriptor);
		}
	}

	[ServiceImporter()]
	public class MultiDiscAppender
	{

		Spread<DiscDescriptor> descriptors = new Spread<DiscDescriptor>(32);

		[Metadata("flt.library.graphics.direct3d11.layers.discdescriptorspread", "DiscDescriptor", "Geometry", SubCategory = "Spread", Author = "jdoe", Help = "")]
		[Operator(false)]
		public DiscAppenderDelegate This(
			Spread<Vector3> position,
			[DefaultAttribute(1f)] Spread<float> scale,
			[DefaultAttribute(1f)] Spread<float> cycles,
			Spread<float> innerRadius,
			Spread<float> phase,
			[DefaultAttribute(32)] Spread<int> resolution,
			Spread<int> colorID,
			Spread<float> clipValue)
		{
			// The longest input spread sets the disc count, and every input spread is read at
			// index k up to that count.
			int count = SpreadUtilities.SpreadMax(
				position, scale, cycles, innerRadius, phase, resolution, colorID, clipValue);

			// The same descriptor spread is reused across calls; only its slice count changes to
			// the new count.
			this.descriptors.SliceCount = count;

			for (int k = 0; k < count; ++k)
			{
				DiscDescriptor descriptor = new DiscDescriptor();

				descriptor.Position = position[k];

				descriptor.cycles = cycles[k];
				descriptor.innerradius = innerRadius[k];
				descriptor.phase = phase[k];
				descriptor.resolution = resolution[k];
				descriptor.Scale = scale[k];
				descriptor.ColorID = colorID[k];
				descriptor.clipValue = clipValue[k];
				descriptors[k] = descriptor;
			}

			return Apply;
		}

		void Apply(DiscAppender appender)
		{
			// The loop is bounded by SliceCount rather than by the length of the backing array.
			DiscDescriptor[] buffer = descriptors.Buffer;

			for (int k = 0; k < descriptors.SliceCount; ++k)
			{
				appender.Append(ref buffer[k]);
			}
		}
	}
}
