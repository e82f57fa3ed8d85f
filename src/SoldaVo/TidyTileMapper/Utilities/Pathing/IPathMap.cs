/*
 * Map contract giving width, height and cell walkability for an entity type.
 */
namespace SoldaVo.TidyTileMapper.Utilities.Pathing
{
	public interface IPathMap
	{
		int GetMapWidth ();
		int GetMapHeight ();
		bool IsWalkable (int x, int y, int z, int entityType);
	}
}
