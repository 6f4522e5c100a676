/*
 * Loads a fixed set of audio assets through a ContentManager once, at construction, and then hands
 * them out through getter methods. The constructor stores the manager first, then fills each field
 * through a private setter. A field is filled either from a single Load call or from LoadEffects,
 * which builds an array from one base name plus numbered suffixes. TryLoadEffects wraps
 * LoadEffects so that a few groups may be absent without stopping construction, while every other
 * load failure propagates out of the constructor. After construction the class does no further
 * work: callers only read what was stored.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Gameplay;

/// <summary>
/// Holds references only. The loaded assets belong to the ContentManager passed in, so unloading
/// that manager disposes the objects these fields still point to.
/// </summary>
internal class SoundBank
{
    /// <summary>
    /// Each single effect is loaded from one asset name. The numbering of the fields does not
    /// follow the order in which the constructor assigns them.
    /// </summary>
    private SoundEffect effect01;

    private SoundEffect effect02;

    private SoundEffect effect03;

    private SoundEffect effect04;

    private SoundEffect effect05;

    private SoundEffect effect06;

    private SoundEffect effect07;

    private SoundEffect effect08;

    private SoundEffect effect09;

    private SoundEffect effect10;

    private SoundEffect effect11;

    private SoundEffect effect12;

    private SoundEffect effect13;

    private SoundEffect effect14;

    private SoundEffect effect15;

    private SoundEffect effect16;

    private SoundEffect effect17;

    private SoundEffect effect18;

    private SoundEffect effect19;

    private SoundEffect effect20;

    private SoundEffect effect21;

    private SoundEffect effect22;

    /// <summary>
    /// Song is the XNA media type played through MediaPlayer, whereas SoundEffect instances are
    /// played directly and can overlap.
    /// </summary>
    private Song song01;

    private Song song02;

    private Song song03;

    private Song song04;

    private Song song05;

    private SoundEffect effect23;

    private SoundEffect effect24;

    private SoundEffect effect25;

    private SoundEffect effect26;

    /// <summary>
    /// Each group array is either built from explicitly named assets or produced by LoadEffects
    /// from a base name with suffixes 1 through count. Groups filled through TryLoadEffects hold
    /// null when that load failed.
    /// </summary>
    private SoundEffect[] effectGroup01;

    private SoundEffect[] effectGroup02;

    private SoundEffect[] effectGroup03;

    private SoundEffect[] effectGroup04;

    private SoundEffect[] effectGroup05;

    private SoundEffect[] effectGroup06;

    private SoundEffect[] effectGroup07;

    private SoundEffect[] effectGroup08;

    private SoundEffect[] effectGroup09;

    private SoundEffect[] effectGroup10;

    private SoundEffect[] effectGroup11;

    private SoundEffect[] effectGroup12;

    /// <summary>
    /// Holds only element 0 of a one-item optional group, and is null when that group failed to
    /// load.
    /// </summary>
    private SoundEffect effect27;

    private SoundEffect[] effectGroup13;

    private SoundEffect[] effectGroup14;

    private SoundEffect effect28;

    private SoundEffect effect29;

    private SoundEffect effect30;

    private SoundEffect effect31;

    private SoundEffect effect32;

    private SoundEffect effect33;

    /// <summary>
    /// Kept after the constructor's first line because LoadEffects reads this field rather than the
    /// constructor parameter.
    /// </summary>
    private ContentManager content;

    /// <summary>
    /// Each getter returns the stored reference as it is. Nothing is loaded on demand, so the
    /// result is whatever the constructor set.
    /// </summary>
    public SoundEffect Effect01()
    {
        return effect01;
    }

    /// <summary>
    /// The setters are private, so these fields change only inside this class, and the constructor
    /// is the only caller shown.
    /// </summary>
    private void SetEffect01(SoundEffect value)
    {
        effect01 = value;
    }

    public SoundEffect Effect02()
    {
        return effect02;
    }

    private void SetEffect02(SoundEffect value)
    {
        effect02 = value;
    }

    public SoundEffect Effect03()
    {
        return effect03;
    }

    private void SetEffect03(SoundEffect value)
    {
        effect03 = value;
    }

    public SoundEffect Effect04()
    {
        return effect04;
    }

    private void SetEffect04(SoundEffect value)
    {
        effect04 = value;
    }

    public SoundEffect Effect05()
    {
        return effect05;
    }

    private void SetEffect05(SoundEffect value)
    {
        effect05 = value;
    }

    public SoundEffect Effect06()
    {
        return effect06;
    }

    private void SetEffect06(SoundEffect value)
    {
        effect06 = value;
    }

    public SoundEffect Effect07()
    {
        return effect07;
    }

    private void SetEffect07(SoundEffect value)
    {
        effect07 = value;
    }

    public SoundEffect Effect08()
    {
        return effect08;
    }

    private void SetEffect08(SoundEffect value)
    {
        effect08 = value;
    }

    public SoundEffect Effect09()
    {
        return effect09;
    }

    private void SetEffect09(SoundEffect value)
    {
        effect09 = value;
    }

    public SoundEffect Effect10()
    {
        return effect10;
    }

    private void SetEffect10(SoundEffect value)
    {
        effect10 = value;
    }

    public SoundEffect Effect11()
    {
        return effect11;
    }

    private void SetEffect11(SoundEffect value)
    {
        effect11 = value;
    }

    public SoundEffect Effect12()
    {
        return effect12;
    }

    private void SetEffect12(SoundEffect value)
    {
        effect12 = value;
    }

    public SoundEffect Effect13()
    {
        return effect13;
    }

    private void SetEffect13(SoundEffect value)
    {
        effect13 = value;
    }

    public SoundEffect Effect14()
    {
        return effect14;
    }

    private void SetEffect14(SoundEffect value)
    {
        effect14 = value;
    }

    public SoundEffect Effect15()
    {
        return effect15;
    }

    private void SetEffect15(SoundEffect value)
    {
        effect15 = value;
    }

    public SoundEffect Effect16()
    {
        return effect16;
    }

    private void SetEffect16(SoundEffect value)
    {
        effect16 = value;
    }

    public SoundEffect Effect17()
    {
        return effect17;
    }

    private void SetEffect17(SoundEffect value)
    {
        effect17 = value;
    }

    public SoundEffect Effect18()
    {
        return effect18;
    }

    private void SetEffect18(SoundEffect value)
    {
        effect18 = value;
    }

    public SoundEffect Effect19()
    {
        return effect19;
    }

    private void SetEffect19(SoundEffect value)
    {
        effect19 = value;
    }

    public SoundEffect Effect20()
    {
        return effect20;
    }

    private void SetEffect20(SoundEffect value)
    {
        effect20 = value;
    }

    public SoundEffect Effect21()
    {
        return effect21;
    }

    private void SetEffect21(SoundEffect value)
    {
        effect21 = value;
    }

    public SoundEffect Effect22()
    {
        return effect22;
    }

    private void SetEffect22(SoundEffect value)
    {
        effect22 = value;
    }

    /// <summary>
    /// Follows the same pattern as the effect getters: the stored Song is returned with no loading
    /// or checking.
    /// </summary>
    public Song Song01()
    {
        return song01;
    }

    private void SetSong01(Song value)
    {
        song01 = value;
    }

    public Song Song02()
    {
        return song02;
    }

    private void SetSong02(Song value)
    {
        song02 = value;
    }

    public Song Song03()
    {
        return song03;
    }

    private void SetSong03(Song value)
    {
        song03 = value;
    }

    public Song Song04()
    {
        return song04;
    }

    private void SetSong04(Song value)
    {
        song04 = value;
    }

    public Song Song05()
    {
        return song05;
    }

    private void SetSong05(Song value)
    {
        song05 = value;
    }

    public SoundEffect Effect23()
    {
        return effect23;
    }

    private void SetEffect23(SoundEffect value)
    {
        effect23 = value;
    }

    public SoundEffect Effect24()
    {
        return effect24;
    }

    private void SetEffect24(SoundEffect value)
    {
        effect24 = value;
    }

    public SoundEffect Effect25()
    {
        return effect25;
    }

    private void SetEffect25(SoundEffect value)
    {
        effect25 = value;
    }

    public SoundEffect Effect26()
    {
        return effect26;
    }

    private void SetEffect26(SoundEffect value)
    {
        effect26 = value;
    }

    /// <summary>
    /// Returns the array itself, not a copy. A caller that writes into it changes what every later
    /// caller of this getter sees.
    /// </summary>
    public SoundEffect[] EffectGroup01()
    {
        return effectGroup01;
    }

    private void SetEffectGroup01(SoundEffect[] value)
    {
        effectGroup01 = value;
    }

    public SoundEffect[] EffectGroup02()
    {
        return effectGroup02;
    }

    private void SetEffectGroup02(SoundEffect[] value)
    {
        effectGroup02 = value;
    }

    public SoundEffect[] EffectGroup03()
    {
        return effectGroup03;
    }

    private void SetEffectGroup03(SoundEffect[] value)
    {
        effectGroup03 = value;
    }

    public SoundEffect[] EffectGroup04()
    {
        return effectGroup04;
    }

    private void SetEffectGroup04(SoundEffect[] value)
    {
        effectGroup04 = value;
    }

    public SoundEffect[] EffectGroup05()
    {
        return effectGroup05;
    }

    private void SetEffectGroup05(SoundEffect[] value)
    {
        effectGroup05 = value;
    }

    public SoundEffect[] EffectGroup06()
    {
        return effectGroup06;
    }

    private void SetEffectGroup06(SoundEffect[] value)
    {
        effectGroup06 = value;
    }

    public SoundEffect[] EffectGroup07()
    {
        return effectGroup07;
    }

    private void SetEffectGroup07(SoundEffect[] value)
    {
        effectGroup07 = value;
    }

    public SoundEffect[] EffectGroup08()
    {
        return effectGroup08;
    }

    private void SetEffectGroup08(SoundEffect[] value)
    {
        effectGroup08 = value;
    }

    public SoundEffect[] EffectGroup09()
    {
        return effectGroup09;
    }

    private void SetEffectGroup09(SoundEffect[] value)
    {
        effectGroup09 = value;
    }

    public SoundEffect[] EffectGroup10()
    {
        return effectGroup10;
    }

    private void SetEffectGroup10(SoundEffect[] value)
    {
        effectGroup10 = value;
    }

    public SoundEffect[] EffectGroup11()
    {
        return effectGroup11;
    }

    private void SetEffectGroup11(SoundEffect[] value)
    {
        effectGroup11 = value;
    }

    public SoundEffect[] EffectGroup12()
    {
        return effectGroup12;
    }

    private void SetEffectGroup12(SoundEffect[] value)
    {
        effectGroup12 = value;
    }

    public SoundEffect Effect27()
    {
        return effect27;
    }

    private void SetEffect27(SoundEffect value)
    {
        effect27 = value;
    }

    public SoundEffect[] EffectGroup13()
    {
        return effectGroup13;
    }

    private void SetEffectGroup13(SoundEffect[] value)
    {
        effectGroup13 = value;
    }

    public SoundEffect[] EffectGroup14()
    {
        return effectGroup14;
    }

    private void SetEffectGroup14(SoundEffect[] value)
    {
        effectGroup14 = value;
    }

    public SoundEffect Effect28()
    {
        return effect28;
    }

    private void SetEffect28(SoundEffect value)
    {
        effect28 = value;
    }

    public SoundEffect Effect29()
    {
        return effect29;
    }

    private void SetEffect29(SoundEffect value)
    {
        effect29 = value;
    }

    public SoundEffect Effect30()
    {
        return effect30;
    }

    private void SetEffect30(SoundEffect value)
    {
        effect30 = value;
    }

    public SoundEffect Effect31()
    {
        return effect31;
    }

    private void SetEffect31(SoundEffect value)
    {
        effect31 = value;
    }

    public SoundEffect Effect32()
    {
        return effect32;
    }

    private void SetEffect32(SoundEffect value)
    {
        effect32 = value;
    }

    public SoundEffect Effect33()
    {
        return effect33;
    }

    private void SetEffect33(SoundEffect value)
    {
        effect33 = value;
    }

    /// <summary>
    /// Every Load call here runs synchronously. A missing or unreadable asset throws from
    /// ContentManager and stops construction, except for the calls routed through TryLoadEffects.
    /// </summary>
    public SoundBank(ContentManager contentManager)
    {
        // Must come before any load, since LoadEffects and TryLoadEffects reach the manager only
        // through this field.
        content = contentManager;
        // Each asset name comes from a LocalizedText call. ContentManager caches assets by name,
        // so a name that is loaded again returns the same instance.
        SetSong02(content.Load<Song>(Localization.LocalizedText.Lj()));
        SetSong01(content.Load<Song>(Localization.LocalizedText.LK()));
        SetSong03(content.Load<Song>(Localization.LocalizedText.Lk()));
        SetSong04(content.Load<Song>(Localization.LocalizedText.LL()));
        SetEffect01(content.Load<SoundEffect>(Localization.LocalizedText.Ll()));
        SetEffect02(content.Load<SoundEffect>(Localization.LocalizedText.LM()));
        SetEffect03(content.Load<SoundEffect>(Localization.LocalizedText.Lm()));
        SetEffect04(content.Load<SoundEffect>(Localization.LocalizedText.LN()));
        // The assignments do not depend on one another. Their order changes only which failing
        // load throws first, not the stored result.
        SetEffect06(content.Load<SoundEffect>(Localization.LocalizedText.Ln()));
        SetEffect05(content.Load<SoundEffect>(Localization.LocalizedText.LO()));
        SetEffect10(content.Load<SoundEffect>(Localization.LocalizedText.Lo()));
        SetEffect11(content.Load<SoundEffect>(Localization.LocalizedText.LP()));
        SetEffect12(content.Load<SoundEffect>(Localization.LocalizedText.Lp()));
        SetEffect13(content.Load<SoundEffect>(Localization.LocalizedText.LQ()));
        SetEffect14(content.Load<SoundEffect>(Localization.LocalizedText.Lq()));
        SetEffect15(content.Load<SoundEffect>(Localization.LocalizedText.LR()));
        SetEffect16(content.Load<SoundEffect>(Localization.LocalizedText.Lr()));
        SetEffect17(content.Load<SoundEffect>(Localization.LocalizedText.LS()));
        SetEffect18(content.Load<SoundEffect>(Localization.LocalizedText.Ls()));
        SetEffect19(content.Load<SoundEffect>(Localization.LocalizedText.LT()));
        SetEffect20(content.Load<SoundEffect>(Localization.LocalizedText.Lt()));
        SetEffect21(content.Load<SoundEffect>(Localization.LocalizedText.LU()));
        SetEffect22(content.Load<SoundEffect>(Localization.LocalizedText.Lu()));
        SetEffect23(content.Load<SoundEffect>(Localization.LocalizedText.LV()));
        SetEffect24(content.Load<SoundEffect>(Localization.LocalizedText.Lv()));
        SetEffect25(content.Load<SoundEffect>(Localization.LocalizedText.LW()));
        SetEffect26(content.Load<SoundEffect>(Localization.LocalizedText.Lw()));
        // Built from four separately named assets rather than numbered ones, so this initializer
        // fixes the array length at 4.
        SetEffectGroup01(new SoundEffect[4]
        {
            content.Load<SoundEffect>(Localization.LocalizedText.LX()),
            content.Load<SoundEffect>(Localization.LocalizedText.Lx()),
            content.Load<SoundEffect>(Localization.LocalizedText.LY()),
            content.Load<SoundEffect>(Localization.LocalizedText.Ly())
        });
        // With count 3, LoadEffects loads the base name followed by "1", "2" and "3". A base "X"
        // gives X1, X2 and X3 in slots 0, 1 and 2.
        SetEffectGroup02(LoadEffects(Localization.LocalizedText.LZ(), 3));
        SetEffectGroup03(LoadEffects(Localization.LocalizedText.Lz(), 3));
        SetEffectGroup04(LoadEffects(Localization.LocalizedText.lA(), 3));
        SetEffectGroup05(LoadEffects(Localization.LocalizedText.la(), 3));
        SetEffectGroup06(LoadEffects(Localization.LocalizedText.lB(), 3));
        SetEffectGroup07(LoadEffects(Localization.LocalizedText.lb(), 3));
        // A count of 1 still appends a suffix, so the asset loaded is the base name plus "1", not
        // the bare base name.
        SetEffectGroup08(LoadEffects(Localization.LocalizedText.lC(), 1));
        SetEffectGroup09(LoadEffects(Localization.LocalizedText.lc(), 1));
        // These groups are optional. If loading throws, the field becomes null rather than an
        // empty array, so callers need a null check before indexing.
        SetEffectGroup10(TryLoadEffects(Localization.LocalizedText.lD(), 1));
        SetEffectGroup11(TryLoadEffects(Localization.LocalizedText.ld(), 1));
        SetEffectGroup12(TryLoadEffects(Localization.LocalizedText.lE(), 1));
        // The null-conditional index yields null when TryLoadEffects returned null. Otherwise it
        // takes the single element of the one-item array.
        SetEffect27(TryLoadEffects(Localization.LocalizedText.le(), 1)?[0]);
        // Like the earlier LoadEffects calls, this one has no fallback: a missing X1 to X3-style
        // asset throws out of the constructor.
        SetEffectGroup13(LoadEffects(Localization.LocalizedText.lF(), 3));
        // Three explicitly named assets. As with the first group, a failure in any one of them
        // throws from the constructor.
        SetEffectGroup14(new SoundEffect[3]
        {
            content.Load<SoundEffect>(Localization.LocalizedText.lf()),
            content.Load<SoundEffect>(Localization.LocalizedText.lG()),
            content.Load<SoundEffect>(Localization.LocalizedText.lg())
        });
        // The remaining single effects load with no fallback, in the same way as the first block.
        SetEffect28(content.Load<SoundEffect>(Localization.LocalizedText.lH()));
        SetEffect29(content.Load<SoundEffect>(Localization.LocalizedText.lh()));
        SetEffect30(content.Load<SoundEffect>(Localization.LocalizedText.lI()));
        SetEffect31(content.Load<SoundEffect>(Localization.LocalizedText.li()));
        SetEffect32(content.Load<SoundEffect>(Localization.LocalizedText.lJ()));
        SetEffect33(content.Load<SoundEffect>(Localization.LocalizedText.lj()));
    }

    /// <summary>
    /// Turns any exception from LoadEffects, of any type, into a null result. A partly filled array
    /// is never returned.
    /// </summary>
    private SoundEffect[] TryLoadEffects(string assetName, int count)
    {
        try
        {
            // If a later element fails, the elements loaded before it stay cached in the
            // ContentManager even though their array is discarded.
            return LoadEffects(assetName, count);
        }
        catch
        {
            // Null, not an empty array, is the only signal of failure that callers receive.
            return null;
        }
    }

    /// <summary>
    /// Builds an array of count effects whose asset names are assetName followed by a 1-based
    /// index, loading them in index order.
    /// </summary>
    private SoundEffect[] LoadEffects(string assetName, int count)
    {
        // A count of 0 gives an empty array with no loads, and a negative count throws
        // OverflowException at this allocation.
        SoundEffect[] array = new SoundEffect[count];
        for (int i = 0; i < count; i++)
        {
            // Adding 1 makes names start at 1: slot 0 holds assetName plus "1", and slot count-1
            // holds assetName plus count. The sum is computed as an int before concatenation.
            // Written as assetName + i + 1, the base "Y" at i = 0 would become "Y01" instead of
            // "Y1".
            array[i] = content.Load<SoundEffect>(assetName + ((i + 1)).ToString());
        }

        // Every slot is filled once the loop ends, because a failed Load throws out of the method
        // instead of leaving a null slot.
        return array;
    }
}
