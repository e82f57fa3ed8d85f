/*
 * Four times of day numbered 1 to 4, with None as 0.
 */
using UnityEngine;

	public enum TimeOfDay : int{
		None = 0,
		Morning = 1,
		Day = 2,
		Twilight = 3,
		Evening = 4
	}
