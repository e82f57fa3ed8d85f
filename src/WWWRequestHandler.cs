/// <summary>
/// The game sends no web requests, so there is no handler to keep; the static reset is all it has.
/// </summary>
public static class WWWRequestHandler
{
	public static void ClearInstance()
	{
	}
}
