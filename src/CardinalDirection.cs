	/// <summary>
	/// Eight compass directions numbered clockwise from North as 1, with None as 0.
	/// </summary>
	public enum CardinalDirection: int {
		None = 0,
		North = 1,
		NorthEast = 2,
		East = 3, 
		SouthEast = 4,
		South = 5,
	    SouthWest = 6,
		West = 7,
		NorthWest = 8,
	}
