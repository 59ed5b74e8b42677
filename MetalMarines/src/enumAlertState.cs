namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumAlertState.
	/// </summary>
    public enum enumAlertState
    {
        /// <summary>
        /// Direction an alert is changing in.
        /// </summary>
        Rising,
        Fading
    }
}
