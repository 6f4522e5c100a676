/*
 * Holds fixed preset tables. There are two 10-entry PresetKind sequences chosen by Select, and
 * seven-entry parallel arrays of primary labels, secondary labels, levels and offsets. ItemCount
 * matches the seven-entry arrays and Limit matches the sequence length. Select returns the static
 * arrays themselves, so a caller that writes into one changes it for every later caller.
 */
namespace Effects2 {
  public static class Presets {
    public const int ItemCount = 7;
    public const int Limit = 10;
    public static PresetKind[] Select(bool alternate) {
      if (!alternate) {
        return DefaultSequence;
      }
      return AlternateSequence;
    }
    public static readonly string[] PrimaryLabels = new[] {global::App.Strings.StringTable.PresetPrimary1(), global::App.Strings.StringTable.PresetPrimary2(), global::App.Strings.StringTable.PresetPrimary3(), global::App.Strings.StringTable.PresetPrimary4(), global::App.Strings.StringTable.PresetPrimary5(), global::App.Strings.StringTable.PresetPrimary6(), global::App.Strings.StringTable.PresetPrimary7()};
    public static readonly string[] SecondaryLabels = new[] {global::App.Strings.StringTable.PresetSecondary1(), global::App.Strings.StringTable.PresetSecondary2(), global::App.Strings.StringTable.PresetSecondary3(), global::App.Strings.StringTable.PresetSecondary4(), global::App.Strings.StringTable.PresetSecondary5(), global::App.Strings.StringTable.PresetSecondary6(), global::App.Strings.StringTable.PresetSecondary7()};
    /// <summary>
    /// Indexed together with the label arrays: item 1 pairs level 3 with offset 10, and items 4–6
    /// have level 0.
    /// </summary>
    public static readonly int[] Levels = new[] {3, 3, 2, 2, 0, 0, 0};
    public static readonly int[] Offsets = new[] {0, 10, 0, 0, 0, 0, 0};
    private static readonly PresetKind[] AlternateSequence = new[] {PresetKind.Basic, PresetKind.Standard, PresetKind.Strong, PresetKind.Basic, PresetKind.Special, PresetKind.Standard, PresetKind.Strong, PresetKind.Basic, PresetKind.Elite, PresetKind.Quick};
    private static readonly PresetKind[] DefaultSequence = new[] {PresetKind.Standard, PresetKind.Quick, PresetKind.Standard, PresetKind.Basic, PresetKind.Boss, PresetKind.Standard, PresetKind.Quick, PresetKind.Elite, PresetKind.Basic, PresetKind.Boss};
  }
}
