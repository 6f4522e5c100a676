/*
 * Loads a fixed set of sound effects and songs through an XNA ContentManager in the constructor,
 * then hands them out through parameterless getter methods. Asset names come from StringTable
 * calls. Most assets are single loads. Groups of related effects are kept in SoundEffect arrays,
 * built either from listed names or by LoadNumbered, which appends 1-based numbers to a prefix.
 * The ContentManager is stored before any load because LoadNumbered reads it from the field. Every
 * setter is private and is called only from the constructor, so the stored references do not
 * change after construction.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using App.Strings;

namespace Core;

/// <summary>
/// Holds loaded audio assets. A load that throws ends the constructor, so the caller gets no
/// instance when any named asset cannot be loaded.
/// </summary>
internal class SoundBank
{
	/// <summary>
	/// Each single-effect field is assigned at most once, by the constructor through its private
	/// setter. The public getter with the same number reads it back unchanged.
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
	/// Songs are Media assets and are played through MediaPlayer rather than through SoundEffect
	/// instances, so they are kept in separate fields of type Song.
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
	/// Array lengths are fixed at load time. effects01 has 4 elements and effects11 has 3. The
	/// others take the count passed to LoadNumbered: 1 for effects08 and effects09, and 3 for the
	/// rest.
	/// </summary>
	private SoundEffect[] effects01;

	private SoundEffect[] effects02;

	private SoundEffect[] effects03;

	private SoundEffect[] effects04;

	private SoundEffect[] effects05;

	private SoundEffect[] effects06;

	private SoundEffect[] effects07;

	private SoundEffect[] effects08;

	private SoundEffect[] effects09;

	private SoundEffect[] effects10;

	private SoundEffect[] effects11;

	private SoundEffect effect27;

	private SoundEffect effect28;

	private SoundEffect effect29;

	private SoundEffect effect30;

	private SoundEffect effect31;

	private SoundEffect effect32;

	/// <summary>
	/// Kept after the constructor assigns it because LoadNumbered loads through this field, not
	/// through a parameter. ContentManager caches assets by name, so loading the same name twice
	/// yields the same instance. Unloading the manager disposes everything it loaded, including
	/// every object handed out here.
	/// </summary>
	private ContentManager content;

	/// <summary>
	/// Returns the stored reference, so every caller shares one SoundEffect object and no new asset
	/// is loaded per call.
	/// </summary>
	public SoundEffect Effect01()
	{
		return effect01;
	}

	/// <summary>
	/// Private, so only code inside this class can replace the asset behind a getter.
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
	/// Returns the same Song each time. Callers pass it to the media player rather than creating
	/// instances from it.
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
	/// Returns the stored array itself, not a copy. Writing to an element therefore changes what
	/// every later caller of this getter sees.
	/// </summary>
	public SoundEffect[] Effects01()
	{
		return effects01;
	}

	private void SetEffects01(SoundEffect[] value)
	{
		effects01 = value;
	}

	public SoundEffect[] Effects02()
	{
		return effects02;
	}

	private void SetEffects02(SoundEffect[] value)
	{
		effects02 = value;
	}

	public SoundEffect[] Effects03()
	{
		return effects03;
	}

	private void SetEffects03(SoundEffect[] value)
	{
		effects03 = value;
	}

	public SoundEffect[] Effects04()
	{
		return effects04;
	}

	private void SetEffects04(SoundEffect[] value)
	{
		effects04 = value;
	}

	public SoundEffect[] Effects05()
	{
		return effects05;
	}

	private void SetEffects05(SoundEffect[] value)
	{
		effects05 = value;
	}

	public SoundEffect[] Effects06()
	{
		return effects06;
	}

	private void SetEffects06(SoundEffect[] value)
	{
		effects06 = value;
	}

	public SoundEffect[] Effects07()
	{
		return effects07;
	}

	private void SetEffects07(SoundEffect[] value)
	{
		effects07 = value;
	}

	public SoundEffect[] Effects08()
	{
		return effects08;
	}

	private void SetEffects08(SoundEffect[] value)
	{
		effects08 = value;
	}

	public SoundEffect[] Effects09()
	{
		return effects09;
	}

	private void SetEffects09(SoundEffect[] value)
	{
		effects09 = value;
	}

	public SoundEffect[] Effects10()
	{
		return effects10;
	}

	private void SetEffects10(SoundEffect[] value)
	{
		effects10 = value;
	}

	public SoundEffect[] Effects11()
	{
		return effects11;
	}

	private void SetEffects11(SoundEffect[] value)
	{
		effects11 = value;
	}

	public SoundEffect Effect27()
	{
		return effect27;
	}

	private void SetEffect27(SoundEffect value)
	{
		effect27 = value;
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

	/// <summary>
	/// Loads eagerly, one Load call per asset, in the order written. ContentManager.Load throws
	/// when an asset is missing or has a different type, and that stops construction at the failing
	/// line.
	/// </summary>
	public SoundBank(ContentManager contentManager)
	{
		// Must come before the LoadNumbered calls below, which read content rather than
		// contentManager.
		content = contentManager;
		// The type argument must match the processed type of the asset: Song here and SoundEffect
		// below.
		SetSong02(content.Load<Song>(StringTable.KD()));
		SetSong01(content.Load<Song>(StringTable.Kd()));
		SetSong03(content.Load<Song>(StringTable.KE()));
		SetSong04(content.Load<Song>(StringTable.Ke()));
		SetEffect01(content.Load<SoundEffect>(StringTable.KF()));
		SetEffect02(content.Load<SoundEffect>(StringTable.Kf()));
		SetEffect03(content.Load<SoundEffect>(StringTable.KG()));
		SetEffect04(content.Load<SoundEffect>(StringTable.Kg()));
		SetEffect06(content.Load<SoundEffect>(StringTable.KH()));
		SetEffect05(content.Load<SoundEffect>(StringTable.Kh()));
		SetEffect10(content.Load<SoundEffect>(StringTable.KI()));
		SetEffect11(content.Load<SoundEffect>(StringTable.Ki()));
		SetEffect12(content.Load<SoundEffect>(StringTable.KJ()));
		SetEffect13(content.Load<SoundEffect>(StringTable.Kj()));
		SetEffect14(content.Load<SoundEffect>(StringTable.KK()));
		SetEffect15(content.Load<SoundEffect>(StringTable.Kk()));
		SetEffect16(content.Load<SoundEffect>(StringTable.KL()));
		SetEffect17(content.Load<SoundEffect>(StringTable.Kl()));
		SetEffect18(content.Load<SoundEffect>(StringTable.KM()));
		SetEffect19(content.Load<SoundEffect>(StringTable.Km()));
		SetEffect20(content.Load<SoundEffect>(StringTable.KN()));
		SetEffect21(content.Load<SoundEffect>(StringTable.Kn()));
		SetEffect22(content.Load<SoundEffect>(StringTable.KO()));
		SetEffect23(content.Load<SoundEffect>(StringTable.Ko()));
		SetEffect24(content.Load<SoundEffect>(StringTable.KP()));
		SetEffect25(content.Load<SoundEffect>(StringTable.Kp()));
		SetEffect26(content.Load<SoundEffect>(StringTable.KQ()));
		// Names are listed explicitly, so element i holds the asset named by the i-th call, with
		// indices 0 to 3.
		SetEffects01(new SoundEffect[4]
		{
			content.Load<SoundEffect>(StringTable.Kq()),
			content.Load<SoundEffect>(StringTable.KR()),
			content.Load<SoundEffect>(StringTable.Kr()),
			content.Load<SoundEffect>(StringTable.KS())
		});
		// With count 3, LoadNumbered loads prefix+"1", prefix+"2" and prefix+"3" into indices 0, 1
		// and 2.
		SetEffects02(LoadNumbered(StringTable.Ks(), 3));
		SetEffects03(LoadNumbered(StringTable.KT(), 3));
		SetEffects04(LoadNumbered(StringTable.Kt(), 3));
		SetEffects05(LoadNumbered(StringTable.KU(), 3));
		SetEffects06(LoadNumbered(StringTable.Ku(), 3));
		SetEffects07(LoadNumbered(StringTable.KV(), 3));
		// Count 1 gives a one-element array holding only prefix+"1". Callers indexing this array
		// must stay at index 0.
		SetEffects08(LoadNumbered(StringTable.Kv(), 1));
		SetEffects09(LoadNumbered(StringTable.KW(), 1));
		SetEffects10(LoadNumbered(StringTable.Kw(), 3));
		// Three explicitly named assets at indices 0 to 2, built like effects01 rather than
		// through LoadNumbered.
		SetEffects11(new SoundEffect[3]
		{
			content.Load<SoundEffect>(StringTable.KX()),
			content.Load<SoundEffect>(StringTable.Kx()),
			content.Load<SoundEffect>(StringTable.KY())
		});
		// These single effects load after the arrays. The order of loads matters only for which
		// asset reports the failure first.
		SetEffect27(content.Load<SoundEffect>(StringTable.Ky()));
		SetEffect28(content.Load<SoundEffect>(StringTable.KZ()));
		SetEffect29(content.Load<SoundEffect>(StringTable.Kz()));
		SetEffect30(content.Load<SoundEffect>(StringTable.kA()));
		SetEffect31(content.Load<SoundEffect>(StringTable.ka()));
		SetEffect32(content.Load<SoundEffect>(StringTable.kB()));
	}

	/// <summary>
	/// Builds an array of count effects whose asset names are prefix followed by a 1-based index.
	/// It relies on content already being set.
	/// </summary>
	private SoundEffect[] LoadNumbered(string prefix, int count)
	{
		// A count of 0 yields an empty array and no Load calls.
		SoundEffect[] effects = new SoundEffect[count];
		for (int index = 0; index < count; index++)
		{
			// The parentheses make index + 1 an integer sum before it is appended. Without them,
			// prefix + index + 1 would append "0" then "1", giving prefix+"01" for index 0 instead
			// of prefix+"1".
			effects[index] = content.Load<SoundEffect>(prefix + (index + 1));
		}
		// The array is returned without being kept here. The caller stores it through the matching
		// setter.
		return effects;
	}
}
