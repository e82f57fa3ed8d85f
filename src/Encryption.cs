using System;

public static class Encryption
{
	/// <summary>
	/// A new unique id each call, e.g. "3f2b8c1e-...".
	/// </summary>
	public static string GetGUID()
	{
		return Guid.NewGuid().ToString();
	}
}
