namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumSquareStatus.
	/// </summary>
	public enum enumSquareStatus
	{
        /// <summary>
        /// Lifecycle of a map square, from empty through built to destroyed.
        /// </summary>
        Empty,
        Building,
        Built,
        Destroyed
	}
}
