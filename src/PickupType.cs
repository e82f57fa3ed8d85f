/// <summary>
/// Nine pickup kinds numbered 0 to 8, from World_Color to Fire.
/// </summary>
public enum PickupType : int
	{
		World_Color = 0,
		Star = 1,
		Treasure = 2,
		Relic = 3,
		Note = 4,
		Color_Orb = 5,
		Coin = 6,
		Lyre = 7,
		Fire = 8,
	};
