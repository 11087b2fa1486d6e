namespace SeldaVik.Core.Multimedia.Audio
{
	/// <summary>
	/// A spectrum of an audio signal: Size bins for each of ChannelCount channels, interleaved in Data.
	/// </summary>
	public class FFTSpectrum
	{
		public float[] Data;
		public int Size;
		public int ChannelCount;
	}
}
