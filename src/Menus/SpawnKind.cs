namespace Menus
{
    /// <summary>
    /// The computer builder's strategies, which the difficulty profiles list as weighted spawn
    /// rules. None2 is the balanced one, always eligible and tried when another fails.
    /// </summary>
    internal enum SpawnKind
    {
        None2,
        Defend,
        Reinforce,
        Repair,
        Merge
    }
}
