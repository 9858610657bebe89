namespace Modules.LsmModule.ViewModels.LsmCompact
{
	/// <summary>
	///   What the compact on-top window shows.
	/// </summary>
	public enum LsmCompactState
	{
		Undefined,
		Aud,
		Peaks,
		Ltas,
		LsmExpanded,
		LsmShowingPercentile,
	}
}
