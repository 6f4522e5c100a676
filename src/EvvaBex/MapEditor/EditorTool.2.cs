/*
 * Lists twelve map editor tools, from PlaceWall at 0 through Eraser at 11; a default value is
 * PlaceWall.
 */
namespace EvvaBex.MapEditor
{
	internal enum EditorTool
	{
		PlaceWall,
		PlaceWalkable,
		PlacePlayerSpawn,
		PlaceMobSpawner,
		PlaceDecoration,
		PlaceQuarterWall,
		PlaceTower,
		PlaceMonster,
		PlaceHero,
		PlaceLava,
		SelectTower,
		Eraser
	}
}
