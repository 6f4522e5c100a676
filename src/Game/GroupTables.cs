/*
 * Holds fixed lookup data: seven localized primary and secondary labels with seven-entry level and
 * offset arrays, plus two ten-entry world tables, one of which SelectTable returns by a flag.
 */
namespace Game;

public static class GroupTables
{
    public const int TableSize = 7;
    public const int LargeTableSize = 10;

    /// <summary>
    /// These are static readonly, so the localization calls run once at type initialization and
    /// later changes in their results are not seen here.
    /// </summary>
    public static readonly string[] PrimaryLabels = [Localization.LocalizedText.GroupPrimary1(), Localization.LocalizedText.GroupPrimary2(), Localization.LocalizedText.GroupPrimary3(), Localization.LocalizedText.GroupPrimary4(), Localization.LocalizedText.GroupPrimary5(), Localization.LocalizedText.GroupPrimary6(), Localization.LocalizedText.GroupPrimary7()];
    public static readonly string[] SecondaryLabels = [Localization.LocalizedText.GroupSecondary1(), Localization.LocalizedText.GroupSecondary2(), Localization.LocalizedText.GroupSecondary3(), Localization.LocalizedText.GroupSecondary4(), Localization.LocalizedText.GroupSecondary5(), Localization.LocalizedText.GroupSecondary6(), Localization.LocalizedText.GroupSecondary7()];

    /// <summary>
    /// Entry i pairs with label i, and both arrays have TableSize entries.
    /// </summary>
    public static readonly int[] Levels = [3, 3, 2, 2, 0, 0, 0];
    public static readonly int[] Offsets = [0, 10, 0, 0, 0, 0, 0];

    private static readonly GameWorld[] primaryTable =
    [
        GameWorld.Alpha, GameWorld.Beta, GameWorld.Gamma,
        GameWorld.Alpha, GameWorld.Epsilon, GameWorld.Beta,
        GameWorld.Gamma, GameWorld.Alpha, GameWorld.Zeta,
        GameWorld.Delta
    ];

    private static readonly GameWorld[] secondaryTable =
    [
        GameWorld.Beta, GameWorld.Delta, GameWorld.Beta,
        GameWorld.Alpha, GameWorld.Eta, GameWorld.Beta,
        GameWorld.Delta, GameWorld.Zeta, GameWorld.Alpha,
        GameWorld.Eta
    ];

    /// <summary>
    /// Hands out the stored array itself, so a caller writing into it changes the table for every
    /// later caller.
    /// </summary>
    public static GameWorld[] SelectTable(bool primary) => primary ? primaryTable : secondaryTable;
}
