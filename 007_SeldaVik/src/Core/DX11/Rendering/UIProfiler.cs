namespace SeldaVik.Core.DX11.Rendering
{
	using System.Collections.Generic;

	/// <summary>
	/// Keeps the last time reported under each name.
	/// </summary>
	public class UIProfiler : IUIProfiler
	{
		private readonly Dictionary<string, double> timings = new Dictionary<string, double>();

		public IReadOnlyDictionary<string, double> Timings
		{
			get { return timings; }
		}

		public void Report(string name, double milliseconds)
		{
			timings[name] = milliseconds;
		}
	}
}
