using System;

namespace AllGamesLib.Interfaces
{
    /// <summary>
    /// Used on iOS to set the color of the status bar.
    /// </summary>
	public interface ISetStatusBarColor
	{
		/// <summary>
		/// Takes the color as a hex string.
		/// </summary>
		void SetColor(String hex);
	}
}
