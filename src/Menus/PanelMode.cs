namespace Menus
{
    /// <summary>
    /// What the InventoryPanel popup lists: the shop's buildings, the player's items, the stat
    /// options of the selected building, or its link boosts.
    /// </summary>
    internal enum PanelMode
    {
        Shop,
        Inventory,
        Options,
        Boosts
    }
}
