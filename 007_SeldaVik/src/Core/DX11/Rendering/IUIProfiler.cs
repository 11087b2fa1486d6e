namespace SeldaVik.Core.DX11.Rendering
{
	/// <summary>
	/// Receives the timings that profiled renderers report, for display.
	/// </summary>
	public interface IUIProfiler
	{
		void Report(string name, double milliseconds);
	}
}
