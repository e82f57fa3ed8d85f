/// <summary>
/// An internal class that declares no members.
/// </summary>
internal class o{
}
