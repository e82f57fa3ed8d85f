/*
 * Component holding three name strings, with no logic of its own.
 */
using UnityEngine;

public class RelicComponent : MonoBehaviour {
	public string firstName;
	public string secondName;
	public string thirdName;
}
