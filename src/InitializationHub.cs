/*
 * A UIElement subclass with no members of its own.
 */
using UnityEngine;

public class InitializationHub : UIElement {
	
}
