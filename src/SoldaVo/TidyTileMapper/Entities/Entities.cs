// Stand-in for part of the vendored tile-mapper library; the game uses no type of it, only imports the namespace.
namespace SoldaVo.TidyTileMapper.Entities
{
}
