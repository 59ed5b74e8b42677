namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumAILevels.
	/// </summary>
	public enum enumAILevels
	{
        Noob,
        Neophite,
        Average,
        Hard,
        Obscene,
        /// <summary>
        /// Count of real levels, not a selectable level; keep it last.
        /// </summary>
        MaxIndex
	}
}
