namespace AllGamesLib.Interfaces
{
    /// <summary>
    /// Get the sound level of the device.
    /// This interface is implemented by the iOS, Android and WindowsPhone 
    /// platforms in order to get the sound level successfully.
    /// </summary>
	public interface ISoundLevel
	{
        /// <summary>
        /// Start the SoundLevelMeter.
        /// </summary>
		void Start();

        /// <summary>
        /// Stop the SoundLevelMeter.
        /// </summary>
		void Stop();

        /// <summary>
        /// Get the current sound level from the SoundLevelMeter.
        /// </summary>
		double GetLevel();
	}
}
