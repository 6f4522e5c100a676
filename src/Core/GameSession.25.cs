using App.Rendering;
using Effects2;
using EvvaBex.MapEditor;
using Menus;

#nullable disable
namespace Core;

public partial class GameSession : Microsoft.Xna.Framework.Game
{
    // The panels, projectiles and the network layer read the session's state under these names.
    internal TileMap Map => Grid;

    internal EnemySpawner Spawner => ActiveLevel;

    internal System.Random Random => random;

    internal System.Random Rng => random;

    internal GameNetwork Network => ActiveDialog;

    internal SoundBank Sounds => EffectHost;

    internal ArtCatalog Textures => textures;

    internal Caster Player => player;

    internal Microsoft.Xna.Framework.Input.MouseState previousMouseState => PreviousMouse;

    internal int screenWidth => ScreenWidth;

    internal int screenHeight => ScreenHeight;

    // Messages and MessageTimes stay parallel lists under every name, so each caller that adds a
    // line through one of these names adds its age through the matching one.
    internal System.Collections.Generic.List<string> Notifications => Messages;

    internal System.Collections.Generic.List<string> notifications => Messages;

    internal System.Collections.Generic.List<float> MessageTimers => MessageTimes;

    internal System.Collections.Generic.List<float> NotificationTimers => MessageTimes;

    internal System.Collections.Generic.List<float> notificationsAge => MessageTimes;

    internal System.TimeSpan TotalTime() => GetElapsedTime();

    internal int Wave => stage;

    /// <summary>
    /// The hero the local player controls, or the one still waiting to be placed.
    /// </summary>
    internal Caster Q() => GetCurrentScreen();

    /// <summary>
    /// The flag that SetTransitionActive sets, read as IsTransitionActive.
    /// </summary>
    internal bool w() => IsTransitionActive();

    internal bool TryPlaceBuilding(Microsoft.Xna.Framework.Point cell, string kind, int owner, bool broadcast, out Building placed, bool ignoreLimit = false)
        => TryPlaceEntity(cell, kind, owner, broadcast, out placed, ignoreLimit);

    /// <summary>
    /// The id (CurrentIndex) of the selected building, or -1 when none is selected. The monster
    /// panel looks the id up again, so a building removed since it was selected is not found.
    /// </summary>
    internal int SelectedBuildingIndex() => GetPendingEntity()?.CurrentIndex ?? -1;

    /// <summary>
    /// The level whose sprite set draws the level art of the buildings (see
    /// SpriteCache.IndexOfTexture): the current stage.
    /// </summary>
    internal int SpriteTheme => stage;

    // The map list, the map editor and the network layer leave to the main menu and open the
    // editor under these names.
    public void ReturnToMenu() => ResetGame();

    public void EnterEditor(CustomMapData map) => ShowMapEditor(map);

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
