namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumExplosionType.
	/// </summary>
	public enum enumExplosionType
	{
        /// <summary>
        /// Kind of explosion to show for a destroyed target.
        /// </summary>
        Building,
        MetalMarine,
        AAShot
	}
}
