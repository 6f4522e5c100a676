/*
 * Builds a static table of MonsterSprite entries keyed by slot number, using textures from an
 * ArtCatalog. Find then looks entries up by slot, and ResolveSlot turns a numeric code into one of
 * those slots through its tens digit. Find returns only default until Populate has run. Slots 1–8
 * and 13–15 use 64-pixel frames drawn at 200, while slots 9–12 and 16 use 128- or 100-pixel frames
 * drawn at 400.
 */
namespace Effects2 {
  public static class EntryTable {
    /// <summary>
    /// Entries are set through the indexer, so calling this again replaces existing slots instead
    /// of throwing on a duplicate key.
    /// </summary>
    internal static void Populate(global::Core.ArtCatalog art) {
      Entries[1] = new MonsterSprite {Texture = art.GetTexture31(), FrameCount = 8, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[2] = new MonsterSprite {Texture = art.GetTexture322(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[3] = new MonsterSprite {Texture = art.GetTexture51(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[4] = new MonsterSprite {Texture = art.GetTexture522(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[5] = new MonsterSprite {Texture = art.GetTexture60(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[6] = new MonsterSprite {Texture = art.GetTexture53(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[7] = new MonsterSprite {Texture = art.GetTexture54(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[8] = new MonsterSprite {Texture = art.GetTexture55(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[13] = new MonsterSprite {Texture = art.GetTexture56(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[14] = new MonsterSprite {Texture = art.GetTexture57(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[15] = new MonsterSprite {Texture = art.GetTexture58(), FrameCount = 6, FrameWidth = 64, FrameHeight = 64, DrawWidth = 200, DrawHeight = 200};
      Entries[9] = new MonsterSprite {Texture = art.GetTexture59(), FrameCount = 6, FrameWidth = 128, FrameHeight = 128, DrawWidth = 400, DrawHeight = 400};
      Entries[10] = new MonsterSprite {Texture = art.GetSprite23(), FrameCount = 6, FrameWidth = 128, FrameHeight = 128, DrawWidth = 400, DrawHeight = 400};
      Entries[11] = new MonsterSprite {Texture = art.GetSprite22(), FrameCount = 6, FrameWidth = 128, FrameHeight = 128, DrawWidth = 400, DrawHeight = 400};
      Entries[12] = new MonsterSprite {Texture = art.GetSprite21(), FrameCount = 6, FrameWidth = 128, FrameHeight = 128, DrawWidth = 400, DrawHeight = 400};
      Entries[16] = new MonsterSprite {Texture = art.GetSprite24(), FrameCount = 8, FrameWidth = 100, FrameHeight = 100, DrawWidth = 400, DrawHeight = 400};
    }
    /// <summary>
    /// Gives default for any slot Populate never filled, such as 0 or 17.
    /// </summary>
    public static MonsterSprite Find(int slot) {
      MonsterSprite sprite;
      if (!Entries.TryGetValue(slot, out sprite)) {
        return default;
      }
      return sprite;
    }
    public static int ResolveSlot(int code) {
      // Only the tens digit counts: code 352 gives 352 / 10 = 35, and 35 % 10 = 5, which maps to
      // slot 14. A negative code such as -25 gives -2, which falls to the default case and slot 1.
      int digit = code / 10 % 10;
      int slot;
      // Every result is a 64-pixel slot, so slots 5, 9–12 and 16 are never returned from here.
      switch (digit) {
        case 0: slot = 1; break;
        case 1: slot = 8; break;
        case 2: slot = 7; break;
        case 3: slot = 13; break;
        case 4: slot = 6; break;
        case 5: slot = 14; break;
        case 6: slot = 15; break;
        case 7: slot = 2; break;
        case 8: slot = 3; break;
        case 9: slot = 4; break;
        default: slot = 1; break;
      }
      return slot;
    }
    /// <summary>
    /// Shared by all callers and empty until Populate fills it.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, MonsterSprite> Entries = new System.Collections.Generic.Dictionary<int, MonsterSprite>();
  }
}
