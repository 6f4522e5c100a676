using App.Rendering;
using Effects2;
using EvvaBex.MapEditor;
using Menus;

#nullable disable
namespace Core;

public partial class GameSession : Microsoft.Xna.Framework.Game
{
    internal bool TryPlaceBuilding(Microsoft.Xna.Framework.Point cell, string kind, int owner, bool broadcast, out Building placed, bool ignoreLimit = false)
        => TryPlaceEntity(cell, kind, owner, broadcast, out placed, ignoreLimit);

    /// <summary>
    /// The id (CurrentIndex) of the selected building, or -1 when none is selected. The monster
    /// panel looks the id up again, so a building removed since it was selected is not found.
    /// </summary>
    internal int SelectedBuildingIndex() => GetPendingEntity()?.CurrentIndex ?? -1;

    // The map list, the map editor and the network layer leave to the main menu and open the
    // editor under these names.
    /// <summary>
    /// Called by the network layer after it has killed and despawned an enemy. An enemy that was
    /// being inspected is dropped together with its info panel, as when the panel is closed.
    /// </summary>
    internal void OnEnemyRemoved(global::Effects2.Enemy enemy)
    {
        if (enemy == null || GetActiveEntity() != enemy)
            return;
        SetActiveEntity(null);
        hudPanel?.Hide();
    }
}
