/*
 * Looks up, prepares and draws textures for the catalog. GetCachedTexture reads the dictionary
 * returned by GetNamedTextures. LoadTexture builds on it: it adds a prefix to the name, converts
 * the pixels once to premultiplied alpha, and remembers the result per name in extraTextures.
 * CreateCircleTexture builds a soft radial disc in code. RenderLightMap draws circleTexture into
 * lightTarget, centred, and then switches drawing back to the back buffer. The long run of slot
 * accessors each pass one StringTable key to GetCachedTexture and apply no conversion or caching
 * of their own.
 */
namespace Core;

using App.Strings;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


public partial class ArtCatalog {
    #region Textures

    /// <summary>
    /// Returns null when the name is null, empty or only whitespace. Otherwise it returns whatever
    /// the named-texture dictionary holds under that exact key. The lookup's success flag is
    /// discarded because a miss already leaves the out value at its default, so a missing key also
    /// yields null.
    /// </summary>
    public Texture2D GetCachedTexture(string name) {
        if (string.IsNullOrWhiteSpace(name)) { return null; }

        _ = GetNamedTextures().TryGetValue(name, out var value);

        return value;
    }

    /// <summary>
    /// Only null or empty names return early. A whitespace-only name passes this check and is
    /// looked up with the prefix, while GetCachedTexture would reject it. Results are cached under
    /// the unprefixed name, and null results are cached too. A name that missed once will keep
    /// returning null from extraTextures without searching the dictionary again.
    /// </summary>
    public Texture2D LoadTexture(string name) {
        if (string.IsNullOrEmpty(name)) { return null; }

        // This check must run before the conversion below. The pixels are rewritten in the same
        // texture object that the dictionary holds, so a second pass over the same texture would
        // multiply the colours by alpha again and darken them.
        if (extraTextures.TryGetValue(name, out Texture2D value)) { return value; }

        // The dictionary key is the StringTable.OC() prefix followed by the caller's name. The
        // extraTextures key is the bare name.
        var texture = this.GetCachedTexture(StringTable.OC() + name);

        if (null != texture) {
            // One Color per pixel of the full-size texture. GetData and SetData copy the whole top
            // mip level out and back in.
            var pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);

            // FromNonPremultiplied scales each colour channel by the pixel's alpha and leaves
            // alpha as it is. For example, (200, 100, 50, 128) becomes about (100, 50, 25, 128),
            // because 128/255 is roughly 0.5. This matches the premultiplied blending that
            // SpriteBatch uses by default.
            for (var i = 0; i < pixels.Length; i++) { pixels[i] = Color.FromNonPremultiplied(pixels[i].ToVector4()); }

            // The converted pixels are written back into the shared texture instance. Anyone else
            // holding a reference from GetCachedTexture under the same key sees the converted data
            // from now on.
            texture.SetData(pixels);
        }

        // The result is stored even when it is null, which is what makes a miss sticky for this
        // name.
        extraTextures[name] = texture;

        return texture;
    }

    /// <summary>
    /// Builds a size by size texture whose brightness falls off linearly from the centre to zero at
    /// a radius of size/2. Pixels beyond that radius, including the corners, stay fully
    /// transparent. The caller owns the new texture.
    /// </summary>
    private Texture2D CreateCircleTexture(GraphicsDevice device, int size) {
        var result = new Texture2D(device, size, size);

        var data = new Color[size * size];

        // Both coordinates are set to size/2. For size 64 the centre is (32, 32), and distances
        // are measured from integer pixel coordinates, not pixel midpoints.
        var vector = new Vector2(size / 2f);

        for (var y = 0; y < size; y++) {
            for (var i = 0; i < size; i++) {
                var distance = Vector2.Distance(new Vector2(i, y), vector);

                // The falloff is clamped to 0..1 and the cast to byte truncates. For size 64, a
                // pixel at (48, 32) lies 16 away, giving 1 - 16/32 = 0.5, which truncates to 127.
                // The centre pixel gets 255, and anything 32 or more away gets 0.
                var intensity = (byte)(MathHelper.Clamp(1f - distance / (size / 2f), 0f, 1f) * 255f);

                // All four channels are equal, so the texel is already premultiplied white at that
                // alpha. It needs no FromNonPremultiplied pass. The index y * size + i stores the
                // pixels row by row, which is the layout SetData expects.
                data[y * size + i] = new Color(intensity, intensity, intensity, intensity);
            }
        }

        result.SetData(data);

        return result;
    }

    #endregion

    /// <summary>
    /// Steps must stay in this order. The target has to be bound before Clear, because Clear
    /// affects only the current target. SpriteBatch.End must come before unbinding, because sprites
    /// drawn between Begin and End in the default deferred mode are only submitted at End. The
    /// final SetRenderTarget(null) puts later drawing back on the back buffer.
    /// </summary>
    public void RenderLightMap(SpriteBatch spriteBatch) {
        graphicsDevice.SetRenderTarget(lightTarget);

        graphicsDevice.Clear(clearColor);

        // Default Begin settings are used, so blending is premultiplied alpha blending. The
        // circle's equal-channel texels blend as a white glow over clearColor.
        spriteBatch.Begin();

        // Centres the circle in the target by subtracting half the texture size from half the
        // target size. With an 800 by 600 target and a 256 pixel circle, the top-left corner lands
        // at (272, 172).
        var position = new Vector2((TargetWidth / 2f) - (circleTexture.Width / 2f), (TargetHeight / 2f) - (circleTexture.Height / 2f));

        // A white tint leaves the texture's colours unchanged.
        spriteBatch.Draw(circleTexture, position, Color.White);

        spriteBatch.End();

        graphicsDevice.SetRenderTarget(null);
    }

    /// <summary>
    /// Each slot accessor returns exactly what GetCachedTexture gives for one StringTable key, so a
    /// missing key returns null. Unlike LoadTexture, these accessors neither cache nor convert
    /// anything. A texture only appears premultiplied here if the same instance was already
    /// converted through LoadTexture.
    /// </summary>
    public Texture2D TextureSlot001() => this.GetCachedTexture(StringTable.Oc());
    public Texture2D TextureSlot002() => this.GetCachedTexture(StringTable.OD());
    public Texture2D TextureSlot003() => this.GetCachedTexture(StringTable.Od());
    public Texture2D TextureSlot004() => this.GetCachedTexture(StringTable.OE());
    public Texture2D TextureSlot005() => this.GetCachedTexture(StringTable.Oe());
    public Texture2D TextureSlot006() => this.GetCachedTexture(StringTable.OF());
    public Texture2D TextureSlot007() => this.GetCachedTexture(StringTable.Of());
    public Texture2D TextureSlot008() => this.GetCachedTexture(StringTable.OG());
    public Texture2D TextureSlot009() => this.GetCachedTexture(StringTable.Og());
    public Texture2D TextureSlot010() => this.GetCachedTexture(StringTable.OH());
    public Texture2D TextureSlot011() => this.GetCachedTexture(StringTable.Oh());
    public Texture2D TextureSlot012() => this.GetCachedTexture(StringTable.OI());
    public Texture2D TextureSlot013() => this.GetCachedTexture(StringTable.Oi());
    public Texture2D TextureSlot014() => this.GetCachedTexture(StringTable.OJ());
    public Texture2D TextureSlot015() => this.GetCachedTexture(StringTable.Oj());
    public Texture2D TextureSlot016() => this.GetCachedTexture(StringTable.OK());
    public Texture2D TextureSlot017() => this.GetCachedTexture(StringTable.Ok());
    public Texture2D TextureSlot018() => this.GetCachedTexture(StringTable.OL());
    public Texture2D TextureSlot019() => this.GetCachedTexture(StringTable.Ol());
    public Texture2D TextureSlot020() => this.GetCachedTexture(StringTable.OM());
    public Texture2D TextureSlot021() => this.GetCachedTexture(StringTable.Om());
    public Texture2D TextureSlot022() => this.GetCachedTexture(StringTable.ON());
    public Texture2D TextureSlot023() => this.GetCachedTexture(StringTable.On());
    public Texture2D TextureSlot024() => this.GetCachedTexture(StringTable.OO());
    public Texture2D TextureSlot025() => this.GetCachedTexture(StringTable.Oo());
    public Texture2D TextureSlot026() => this.GetCachedTexture(StringTable.OP());
    public Texture2D TextureSlot027() => this.GetCachedTexture(StringTable.Op());
    public Texture2D TextureSlot028() => this.GetCachedTexture(StringTable.OQ());
    public Texture2D TextureSlot029() => this.GetCachedTexture(StringTable.Oq());
    /// <summary>
    /// Each slot is tied to the StringTable member named on its own line, not to a position in a
    /// sequence. Moving or renumbering these lines changes which texture a caller receives.
    /// </summary>
    public Texture2D TextureSlot030() => this.GetCachedTexture(StringTable.kI());
    public Texture2D TextureSlot031() => this.GetCachedTexture(StringTable.OR());
    public Texture2D TextureSlot032() => this.GetCachedTexture(StringTable.Or());
    public Texture2D TextureSlot033() => this.GetCachedTexture(StringTable.OS());
    public Texture2D TextureSlot034() => this.GetCachedTexture(StringTable.Os());
    public Texture2D TextureSlot035() => this.GetCachedTexture(StringTable.OT());
    public Texture2D TextureSlot036() => this.GetCachedTexture(StringTable.Ot());
    public Texture2D TextureSlot037() => this.GetCachedTexture(StringTable.OU());
    public Texture2D TextureSlot038() => this.GetCachedTexture(StringTable.Ou());
    public Texture2D TextureSlot039() => this.GetCachedTexture(StringTable.OV());
    public Texture2D TextureSlot040() => this.GetCachedTexture(StringTable.Ov());
    public Texture2D TextureSlot041() => this.GetCachedTexture(StringTable.OW());
    public Texture2D TextureSlot042() => this.GetCachedTexture(StringTable.Ow());
    public Texture2D TextureSlot043() => this.GetCachedTexture(StringTable.kH());
    public Texture2D TextureSlot044() => this.GetCachedTexture(StringTable.OX());
    public Texture2D TextureSlot045() => this.GetCachedTexture(StringTable.Ox());
    public Texture2D TextureSlot046() => this.GetCachedTexture(StringTable.kg());
    public Texture2D TextureSlot047() => this.GetCachedTexture(StringTable.kh());
    public Texture2D TextureSlot048() => this.GetCachedTexture(StringTable.OY());
    public Texture2D TextureSlot049() => this.GetCachedTexture(StringTable.Oy());
    public Texture2D TextureSlot050() => this.GetCachedTexture(StringTable.OZ());
    public Texture2D TextureSlot051() => this.GetCachedTexture(StringTable.Oz());
    public Texture2D TextureSlot052() => this.GetCachedTexture(StringTable.oA());
    public Texture2D TextureSlot053() => this.GetCachedTexture(StringTable.oa());
    public Texture2D TextureSlot054() => this.GetCachedTexture(StringTable.oB());
    public Texture2D TextureSlot055() => this.GetCachedTexture(StringTable.ob());
    public Texture2D TextureSlot056() => this.GetCachedTexture(StringTable.oC());
    public Texture2D TextureSlot057() => this.GetCachedTexture(StringTable.oc());
    public Texture2D TextureSlot058() => this.GetCachedTexture(StringTable.oD());
    public Texture2D TextureSlot059() => this.GetCachedTexture(StringTable.od());
    public Texture2D TextureSlot060() => this.GetCachedTexture(StringTable.oE());
    public Texture2D TextureSlot061() => this.GetCachedTexture(StringTable.oe());
    public Texture2D TextureSlot062() => this.GetCachedTexture(StringTable.oF());
    public Texture2D TextureSlot063() => this.GetCachedTexture(StringTable.of());
    public Texture2D TextureSlot064() => this.GetCachedTexture(StringTable.oG());
    public Texture2D TextureSlot065() => this.GetCachedTexture(StringTable.og());
    public Texture2D TextureSlot066() => this.GetCachedTexture(StringTable.oH());
    public Texture2D TextureSlot067() => this.GetCachedTexture(StringTable.oh());
    public Texture2D TextureSlot068() => this.GetCachedTexture(StringTable.oI());
    public Texture2D TextureSlot069() => this.GetCachedTexture(StringTable.oi());
    public Texture2D TextureSlot070() => this.GetCachedTexture(StringTable.oJ());
    public Texture2D TextureSlot071() => this.GetCachedTexture(StringTable.oj());
    public Texture2D TextureSlot072() => this.GetCachedTexture(StringTable.oK());
    public Texture2D TextureSlot073() => this.GetCachedTexture(StringTable.ok());
    public Texture2D TextureSlot074() => this.GetCachedTexture(StringTable.oL());
    public Texture2D TextureSlot075() => this.GetCachedTexture(StringTable.ol());
    public Texture2D TextureSlot076() => this.GetCachedTexture(StringTable.oM());
    public Texture2D TextureSlot077() => this.GetCachedTexture(StringTable.om());
    public Texture2D TextureSlot078() => this.GetCachedTexture(StringTable.oN());
    public Texture2D TextureSlot079() => this.GetCachedTexture(StringTable.on());
    public Texture2D TextureSlot080() => this.GetCachedTexture(StringTable.oO());
    public Texture2D TextureSlot081() => this.GetCachedTexture(StringTable.oo());
    public Texture2D TextureSlot082() => this.GetCachedTexture(StringTable.oP());
    public Texture2D TextureSlot083() => this.GetCachedTexture(StringTable.op());
    public Texture2D TextureSlot084() => this.GetCachedTexture(StringTable.oQ());
    public Texture2D TextureSlot085() => this.GetCachedTexture(StringTable.oq());
    public Texture2D TextureSlot086() => this.GetCachedTexture(StringTable.oR());
    /// <summary>
    /// The @ prefix lets the StringTable member named or be called as an ordinary identifier,
    /// because or is a contextual keyword in C# patterns.
    /// </summary>
    public Texture2D TextureSlot087() => this.GetCachedTexture(StringTable.@or());
    public Texture2D TextureSlot088() => this.GetCachedTexture(StringTable.oS());
    public Texture2D TextureSlot089() => this.GetCachedTexture(StringTable.os());
    public Texture2D TextureSlot090() => this.GetCachedTexture(StringTable.oT());
    public Texture2D TextureSlot091() => this.GetCachedTexture(StringTable.ot());
    public Texture2D TextureSlot092() => this.GetCachedTexture(StringTable.oU());
    public Texture2D TextureSlot093() => this.GetCachedTexture(StringTable.ou());
    public Texture2D TextureSlot094() => this.GetCachedTexture(StringTable.oV());
    public Texture2D TextureSlot095() => this.GetCachedTexture(StringTable.ov());
    public Texture2D TextureSlot096() => this.GetCachedTexture(StringTable.oW());
    public Texture2D TextureSlot097() => this.GetCachedTexture(StringTable.ow());
    public Texture2D TextureSlot098() => this.GetCachedTexture(StringTable.oX());
    public Texture2D TextureSlot099() => this.GetCachedTexture(StringTable.ox());
    public Texture2D TextureSlot100() => this.GetCachedTexture(StringTable.oY());
    public Texture2D TextureSlot101() => this.GetCachedTexture(StringTable.oy());
    public Texture2D TextureSlot102() => this.GetCachedTexture(StringTable.oZ());
    public Texture2D TextureSlot103() => this.GetCachedTexture(StringTable.oz());
    public Texture2D TextureSlot104() => this.GetCachedTexture(StringTable.PA());
    public Texture2D TextureSlot105() => this.GetCachedTexture(StringTable.Pa());
    public Texture2D TextureSlot106() => this.GetCachedTexture(StringTable.PB());
    public Texture2D TextureSlot107() => this.GetCachedTexture(StringTable.Pb());
    public Texture2D TextureSlot108() => this.GetCachedTexture(StringTable.PC());
    public Texture2D TextureSlot109() => this.GetCachedTexture(StringTable.Pc());
    public Texture2D TextureSlot110() => this.GetCachedTexture(StringTable.PD());
    public Texture2D TextureSlot111() => this.GetCachedTexture(StringTable.Pd());
    public Texture2D TextureSlot112() => this.GetCachedTexture(StringTable.PE());
    public Texture2D TextureSlot113() => this.GetCachedTexture(StringTable.Pe());
    public Texture2D TextureSlot114() => this.GetCachedTexture(StringTable.PF());
    public Texture2D TextureSlot115() => this.GetCachedTexture(StringTable.Pf());
    public Texture2D TextureSlot116() => this.GetCachedTexture(StringTable.PG());
    public Texture2D TextureSlot117() => this.GetCachedTexture(StringTable.Pg());
    public Texture2D TextureSlot118() => this.GetCachedTexture(StringTable.PH());
    public Texture2D TextureSlot119() => this.GetCachedTexture(StringTable.Ph());
    public Texture2D TextureSlot120() => this.GetCachedTexture(StringTable.PI());
    public Texture2D TextureSlot121() => this.GetCachedTexture(StringTable.Pi());
    public Texture2D TextureSlot122() => this.GetCachedTexture(StringTable.PJ());
    public Texture2D TextureSlot123() => this.GetCachedTexture(StringTable.Pj());
    public Texture2D TextureSlot124() => this.GetCachedTexture(StringTable.PK());
    public Texture2D TextureSlot125() => this.GetCachedTexture(StringTable.Pk());
    public Texture2D TextureSlot126() => this.GetCachedTexture(StringTable.PL());
    public Texture2D TextureSlot127() => this.GetCachedTexture(StringTable.Pl());
    public Texture2D TextureSlot128() => this.GetCachedTexture(StringTable.PM());
    public Texture2D TextureSlot129() => this.GetCachedTexture(StringTable.Pm());
    public Texture2D TextureSlot130() => this.GetCachedTexture(StringTable.PN());
    public Texture2D TextureSlot131() => this.GetCachedTexture(StringTable.Pn());
    public Texture2D TextureSlot132() => this.GetCachedTexture(StringTable.PO());
    public Texture2D TextureSlot133() => this.GetCachedTexture(StringTable.Po());
    public Texture2D TextureSlot134() => this.GetCachedTexture(StringTable.PP());
    public Texture2D TextureSlot135() => this.GetCachedTexture(StringTable.Pp());
    public Texture2D TextureSlot136() => this.GetCachedTexture(StringTable.PQ());
    public Texture2D TextureSlot137() => this.GetCachedTexture(StringTable.Pq());
    public Texture2D TextureSlot138() => this.GetCachedTexture(StringTable.PR());
    public Texture2D TextureSlot139() => this.GetCachedTexture(StringTable.Pr());
    public Texture2D TextureSlot140() => this.GetCachedTexture(StringTable.kF());
    public Texture2D TextureSlot141() => this.GetCachedTexture(StringTable.PS());
    public Texture2D TextureSlot142() => this.GetCachedTexture(StringTable.Ps());
    public Texture2D TextureSlot143() => this.GetCachedTexture(StringTable.PT());
    public Texture2D TextureSlot144() => this.GetCachedTexture(StringTable.Pt());
    public Texture2D TextureSlot145() => this.GetCachedTexture(StringTable.PU());
    public Texture2D TextureSlot146() => this.GetCachedTexture(StringTable.Pu());
    public Texture2D TextureSlot147() => this.GetCachedTexture(StringTable.PV());
    public Texture2D TextureSlot148() => this.GetCachedTexture(StringTable.Pv());
    public Texture2D TextureSlot149() => this.GetCachedTexture(StringTable.PW());
    public Texture2D TextureSlot150() => this.GetCachedTexture(StringTable.Pw());
    public Texture2D TextureSlot151() => this.GetCachedTexture(StringTable.PX());
    public Texture2D TextureSlot152() => this.GetCachedTexture(StringTable.Px());
    public Texture2D TextureSlot153() => this.GetCachedTexture(StringTable.PY());
    public Texture2D TextureSlot154() => this.GetCachedTexture(StringTable.Py());
    public Texture2D TextureSlot155() => this.GetCachedTexture(StringTable.PZ());
    public Texture2D TextureSlot156() => this.GetCachedTexture(StringTable.Pz());
    public Texture2D TextureSlot157() => this.GetCachedTexture(StringTable.pA());
    /// <summary>
    /// The last slot follows the same rule as the others: no caching or conversion, and null when
    /// its key is absent from the named textures.
    /// </summary>
    public Texture2D TextureSlot158() => this.GetCachedTexture(StringTable.pa());
}
