	/// <summary>
	/// Two image formats, with Tga as 0 and Jpg as 1.
	/// </summary>
	public enum IMGFormat : int {
		Tga = 0,
        Jpg = 1
	}
