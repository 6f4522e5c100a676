/*
 * Map editor tools, numbered 0 to 11; PlaceWall is the default value.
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
