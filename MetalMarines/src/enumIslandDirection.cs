namespace MetalMarines
{
	/// <summary>
	/// The way an island faces. Island.Direction is used both as a number (Game.cs works out the
	/// facing angle as 45 degrees plus 90 degrees per step, in screen space where Y grows downward)
	/// and compared with these names (AI.cs), so they are long constants rather than an enum.
	/// </summary>
	public static class enumIslandDirection
	{
		public const long FacingSouthEast	= 0;
		public const long FacingSouthWest	= 1;
		public const long FacingNorthWest	= 2;
		public const long FacingNorthEast	= 3;
	}
}
