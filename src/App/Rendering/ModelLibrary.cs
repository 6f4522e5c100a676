/*
 * Loads a fixed catalog of XNA models once, measures each mesh's bounds, and reads per-mesh tags
 * from mesh names to assign textures, tints and part roles. It then answers sizing, placement,
 * height-sampling and drawing requests by file name or by State. LoadContent must run first: until
 * then the dictionaries are empty, so lookups return defaults (1 for heights, identity matrices, a
 * 300-unit sphere) and DrawModel draws nothing. During loading, ComputeBounds creates each
 * MeshInfo, ApplyMeshTag sets its texture and part, and ComputeBoneAnchors turns merged part
 * bounds into pivot points. At draw time, each mesh's local animation (idle motion, or a
 * walk-and-pose rig when a sample asks for it) is composed with its bone transform and the
 * caller's world matrix, and the mesh's BasicEffect is reconfigured before drawing.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
    /// <summary>
    /// Holds one ModelEntry per successfully loaded file name plus the loaded tag textures; the
    /// static arrays are shared by all instances while the dictionaries belong to this instance.
    /// </summary>
    public sealed class ModelLibrary
    {
        /// <summary>
        /// Indexed directly by the integer value of a State through ModelFileName, so its order
        /// must match State's values; it has 19 entries, so valid indices run from 0 through 18.
        /// </summary>
        public static readonly string[] ModelFileNames;

        /// <summary>
        /// 51 entries, loaded with the grey fallback as their default texture because their
        /// TextureGroup has no suffix.
        /// </summary>
        public static readonly string[] PropFileNames;

        /// <summary>
        /// 28 entries, also defaulting to the fallback texture because their TextureGroup has no
        /// suffix.
        /// </summary>
        public static readonly string[] CharacterFileNames;

        /// <summary>
        /// Each group pairs a content base path with one of the file-name arrays; LoadContent loads
        /// every name of each group from its base path, and a non-null Suffix names one texture
        /// file shared as the default texture of that group's models.
        /// </summary>
        private static readonly TextureGroup[] TextureGroups;

        /// <summary>
        /// 26 texture names tried at load from one fixed folder; ApplyMeshTag tags a mesh only when
        /// its first name token is one of these, using the fallback texture when that name's file
        /// did not load.
        /// </summary>
        private static readonly string[] TaggedTextureNames;

        /// <summary>
        /// Keyed by file name with ordinal comparison; a file that failed to load has no entry,
        /// which is how HasModel and every getter tell it apart.
        /// </summary>
        private readonly Dictionary<string, ModelEntry> models = new Dictionary<string, ModelEntry>(StringComparer.Ordinal);

        /// <summary>
        /// Holds only tag textures whose files were found and decoded; missing ones are simply
        /// absent.
        /// </summary>
        private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

        /// <summary>
        /// 1x1 light grey texture created in LoadContent, used for groups without their own texture
        /// and for listed tag textures that failed to load.
        /// </summary>
        private Texture2D fallbackTexture;

        /// <summary>
        /// Stored by LoadContent; DrawModel skips setting sampler states while it is still null.
        /// </summary>
        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// Set at the start of LoadContent, so a second call returns at once even if the first one
        /// skipped models.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Builds the name arrays before TextureGroups, because the groups hold references to those
        /// same arrays.
        /// </summary>
        static ModelLibrary()
        {
            ModelFileNames = new[]
            {
                StringTable.aOG(), StringTable.aOg(), StringTable.aOH(), StringTable.aOh(), StringTable.aOI(),
                StringTable.aOi(), StringTable.aOJ(), StringTable.aOj(), StringTable.aOK(), StringTable.aOk(),
                StringTable.aOL(), StringTable.aOl(), StringTable.aOM(), StringTable.aOm(), StringTable.aON(),
                StringTable.aOn(), StringTable.aOO(), StringTable.aOo(), StringTable.aOP()
            };
            PropFileNames = new[]
            {
                StringTable.aOp(), StringTable.aOQ(), StringTable.aOq(), StringTable.aOR(), StringTable.aOr(),
                StringTable.aOS(), StringTable.aOs(), StringTable.aOT(), StringTable.aOt(), StringTable.aOU(),
                StringTable.aOu(), StringTable.aOV(), StringTable.aOv(), StringTable.aOW(), StringTable.aOw(),
                StringTable.aOX(), StringTable.aOx(), StringTable.aOY(), StringTable.aOy(), StringTable.aOZ(),
                StringTable.aOz(), StringTable.aoA(), StringTable.aoa(), StringTable.aoB(), StringTable.aob(),
                StringTable.aoC(), StringTable.aoc(), StringTable.aoD(), StringTable.aod(), StringTable.aoE(),
                StringTable.aoe(), StringTable.aoF(), StringTable.aof(), StringTable.aoG(), StringTable.aog(),
                StringTable.aoH(), StringTable.aoh(), StringTable.aoI(), StringTable.aoi(), StringTable.aoJ(),
                StringTable.aoj(), StringTable.aoK(), StringTable.aok(), StringTable.aoL(), StringTable.aol(),
                StringTable.aoM(), StringTable.aom(), StringTable.aoN(), StringTable.aon(), StringTable.aoO(),
                StringTable.aoo()
            };
            CharacterFileNames = new[]
            {
                StringTable.anB(), StringTable.anb(), StringTable.anC(), StringTable.anc(), StringTable.anD(),
                StringTable.@and(), StringTable.anE(), StringTable.ane(), StringTable.anF(), StringTable.anf(),
                StringTable.anG(), StringTable.ang(), StringTable.anH(), StringTable.anh(), StringTable.anI(),
                StringTable.ani(), StringTable.anJ(), StringTable.anj(), StringTable.anK(), StringTable.ank(),
                StringTable.anL(), StringTable.anl(), StringTable.anM(), StringTable.anm(), StringTable.anN(),
                StringTable.ann(), StringTable.anO(), StringTable.ana()
            };
            TextureGroups = new[]
            {
                new TextureGroup { BasePath = StringTable.aoP(), Suffix = StringTable.aop(), Names = ModelFileNames },
                new TextureGroup { BasePath = StringTable.aoQ(), Suffix = null, Names = PropFileNames },
                new TextureGroup { BasePath = StringTable.aoq(), Suffix = null, Names = CharacterFileNames }
            };
            TaggedTextureNames = new[]
            {
                StringTable.gU(), StringTable.aoR(), StringTable.aor(), StringTable.aOE(), StringTable.anR(),
                StringTable.gu(), StringTable.abF(), StringTable.aoS(), StringTable.aos(), StringTable.aoT(),
                StringTable.aot(), StringTable.aoU(), StringTable.aou(), StringTable.aoV(), StringTable.aov(),
                StringTable.aoW(), StringTable.aow(), StringTable.aOF(), StringTable.aoX(), StringTable.aox(),
                StringTable.aoY(), StringTable.aOe(), StringTable.aOf(), StringTable.anT(), StringTable.aoy(),
                StringTable.aoZ()
            };
        }

        /// <summary>
        /// True once LoadContent has started; it does not mean every model loaded.
        /// </summary>
        public bool IsLoaded => loaded;

        /// <summary>Number of cataloged models.</summary>
        public int ModelCount => models.Count;

        /// <summary>
        /// Casts the State to an array index; a value outside 0..18 throws
        /// IndexOutOfRangeException, and every State-keyed overload goes through here.
        /// </summary>
        public static string ModelFileName(State state) => ModelFileNames[(int)state];

        public void LoadContent(ContentManager content, GraphicsDevice device)
        {
            // Repeat calls are no-ops, so the content manager and device passed on later calls are
            // ignored.
            if (loaded)
                return;
            loaded = true;
            graphicsDevice = device;
            // The fallback is created before any tag lookup so ApplyMeshTag can use it for listed
            // names whose texture file is missing.
            fallbackTexture = new Texture2D(device, 1, 1);
            fallbackTexture.SetData(new[] { new Color(230, 230, 230) });
            // Tag textures must be loaded before the model loop, because ApplyMeshTag reads the
            // textures dictionary while each model is processed.
            foreach (var name in TaggedTextureNames)
            {
                // The path is relative to the content root and read by LoadTexture straight from
                // disk rather than through the content pipeline; a missing file gives null and
                // leaves no entry.
                var texture = LoadTexture(content, device, System.IO.Path.Combine(StringTable.ano(), StringTable.anP(), StringTable.anp() + name + StringTable.mB()));
                if (texture != null)
                    textures[name] = texture;
            }
            foreach (var group in TextureGroups)
            {
                // Only a group with a Suffix gets its own texture, loaded from a file path with
                // '/' turned into the platform separator; if that load fails the group falls back
                // to the grey texture.
                var groupTexture = group.Suffix != null
                    ? LoadTexture(content, device, System.IO.Path.Combine(group.BasePath.Replace('/', System.IO.Path.DirectorySeparatorChar), group.Suffix)) ?? fallbackTexture
                    : fallbackTexture;
                // Each file loads inside its own try, so one bad model is skipped without stopping
                // the rest, and a skipped name never enters models.
                foreach (var fileName in group.Names)
                    try
                    {
                        // The content name uses BasePath unchanged, joined by a separator string,
                        // unlike the file path built for the group texture.
                        var model = content.Load<Model>(group.BasePath + StringTable.cp() + fileName);
                        var created = new ModelEntry();
                        created.Model = model;
                        // Absolute bone transforms are computed once here and reused for bounds,
                        // height sampling and every draw.
                        created.BoneTransforms = new Matrix[model.Bones.Count];
                        created.DefaultTexture = groupTexture;
                        var entry = created;
                        model.CopyAbsoluteBoneTransformsTo(entry.BoneTransforms);
                        // The array starts with null slots; ComputeBounds fills every slot, so it
                        // must run before ApplyMeshTag and ComputeBoneAnchors, which read these
                        // objects.
                        entry.MeshInfos = new MeshInfo[model.Meshes.Count];
                        entry.Bounds = ComputeBounds(model, entry.BoneTransforms, entry.MeshInfos);
                        var center = (entry.Bounds.Min + entry.Bounds.Max) * 0.5f;
                        // Moves the model so its bounds are centered on X/Z and its lowest point
                        // sits at y=0; for bounds (-1,0.5,-2)..(3,4.5,2) the center is (1,2.5,0)
                        // and the translation is (-1,-0.5,0).
                        entry.Normalization = Matrix.CreateTranslation(-center.X, -entry.Bounds.Min.Y, -center.Z);
                        // The 0.001 floor keeps the scale divisions in the world-matrix and sphere
                        // methods finite for a flat model; the example bounds above give a height
                        // of 4.
                        entry.Height = Math.Max(0.001f, entry.Bounds.Max.Y - entry.Bounds.Min.Y);
                        // Footprint = longer horizontal (X/Z) extent, yaw-independent.
                        entry.Width = Math.Max(0.001f, Math.Max(entry.Bounds.Max.X - entry.Bounds.Min.X, entry.Bounds.Max.Z - entry.Bounds.Min.Z));
                        // Mesh index i matches MeshInfos[i], which DrawModel relies on when it
                        // pairs meshes with their infos.
                        for (var meshIndex = 0; meshIndex < model.Meshes.Count; meshIndex++)
                            ApplyMeshTag(model.Meshes[meshIndex].Name, entry.MeshInfos[meshIndex]);
                        // Runs after tagging, since anchors are grouped by the Part values that
                        // ApplyMeshTag assigned.
                        ComputeBoneAnchors(entry);
                        // Vertex colors and specular are kept only for files whose name starts
                        // with a given prefix.
                        ConfigureEffects(model, fileName.StartsWith(StringTable.anQ(), StringComparison.Ordinal));
                        // Stored last, so a model that throws anywhere above is never registered;
                        // a duplicate name overwrites the earlier entry.
                        models[fileName] = entry;
                    }
                    catch (Exception)
                    {
                        // Missing or unreadable models are skipped.
                    }
            }
        }

        /// <summary>
        /// Works in three passes over MeshInfos: merge per-part min/max across meshes, then set
        /// each mesh's Offset and the entry's BoneAnchors from the merged boxes, then apply special
        /// cases. Meshes whose Part is Flags2.A are left out of the merge and pivot on their own
        /// center.
        /// </summary>
        private static void ComputeBoneAnchors(ModelEntry entry)
        {
            var bounds = new BoneBounds
            {
                MinByBone = new Dictionary<Flags2, Vector3>(),
                MaxByBone = new Dictionary<Flags2, Vector3>()
            };
            foreach (var info in entry.MeshInfos)
            {
                if (info.Part == Flags2.A)
                    continue;
                // The first mesh of a part seeds both dictionaries, so MinByBone and MaxByBone
                // always have the same keys.
                if (!bounds.MinByBone.ContainsKey(info.Part))
                {
                    bounds.MinByBone[info.Part] = info.Min;
                    bounds.MaxByBone[info.Part] = info.Max;
                    continue;
                }

                // Later meshes widen the box component by component; for example, (0,1,0)-(1,2,1)
                // merged with (0.5,0,0)-(2,1.5,1) gives (0,0,0)-(2,2,1).
                bounds.MinByBone[info.Part] = Vector3.Min(bounds.MinByBone[info.Part], info.Min);
                bounds.MaxByBone[info.Part] = Vector3.Max(bounds.MaxByBone[info.Part], info.Max);
            }

            // Every mesh of one part gets the same pivot, so all of them rotate together in
            // ComputeRigTransform.
            foreach (var info in entry.MeshInfos)
                info.Offset = info.Part == Flags2.A ? info.Center : GetPartAnchor(info.Part, ref bounds);
            foreach (var part in bounds.MinByBone.Keys)
                entry.BoneAnchors[part] = GetPartAnchor(part, ref bounds);
            // IsTall keeps its default of true when no mesh is tagged Flags2.e; otherwise the
            // merged box counts as tall when its Y extent is at least 0.8 of its Z extent, e.g.
            // Y=1 and Z=1.2 give 1 >= 0.96, which is true.
            if (bounds.MinByBone.ContainsKey(Flags2.e))
            {
                var size = bounds.MaxByBone[Flags2.e] - bounds.MinByBone[Flags2.e];
                entry.IsTall = size.Y >= size.Z * 0.8f;
            }

            // When Flags2.I meshes exist, their pivot is remembered so that meshes tagged Flags2.i
            // pivot there instead of on their own top center.
            if (bounds.MaxByBone.ContainsKey(Flags2.I))
            {
                entry.OverrideAnchor = GetPartAnchor(Flags2.I, ref bounds);
                entry.HasOverrideAnchor = true;
            }

            // Runs after the override anchor is known, because it overwrites the Offset values
            // that the second pass set for Flags2.i meshes.
            foreach (var info in entry.MeshInfos)
            {
                if (info.Part == Flags2.i)
                    info.Offset = entry.HasOverrideAnchor ? entry.OverrideAnchor : info.TopCenter;
                // A Flags2.k mesh is marked IsOpen only when its center height lies within the
                // merged Y range of the Flags2.F meshes, with 0.01 of slack at the top;
                // ComputeRigTransform animates only open ones.
                if (info.Part == Flags2.k && bounds.MinByBone.ContainsKey(Flags2.F))
                    info.IsOpen = info.Center.Y >= bounds.MinByBone[Flags2.F].Y && info.Center.Y <= bounds.MaxByBone[Flags2.F].Y + 0.01f;
            }
        }

        /// <summary>Pivot point of a part from the combined bounds of its meshes.</summary>
        private static Vector3 GetPartAnchor(Flags2 part, ref BoneBounds bounds)
        {
            // Both lookups throw KeyNotFoundException for a part with no meshes; every caller here
            // passes a key already present in the dictionaries.
            var min = bounds.MinByBone[part];
            var max = bounds.MaxByBone[part];
            var center = (min + max) * 0.5f;
            // Picks a point on the merged box by part: top-center for the first listed group,
            // bottom-center for Flags2.F and Flags2.e, the max-Z face for Flags2.J, the max-X face
            // for Flags2.j, the min-X face for Flags2.K, and the box center otherwise. For box
            // (0,0,0)-(2,4,2), top-center is (1,4,1) and bottom-center is (1,0,1).
            switch (part)
            {
                case Flags2.f:
                case Flags2.G:
                case Flags2.g:
                case Flags2.H:
                case Flags2.h:
                case Flags2.I:
                case Flags2.L:
                case Flags2.l:
                case Flags2.M:
                case Flags2.m:
                    return new Vector3(center.X, max.Y, center.Z);
                case Flags2.F:
                    return new Vector3(center.X, min.Y, center.Z);
                case Flags2.e:
                    return new Vector3(center.X, min.Y, center.Z);
                case Flags2.J:
                    return new Vector3(center.X, center.Y, max.Z);
                case Flags2.j:
                    return new Vector3(max.X, center.Y, center.Z);
                case Flags2.K:
                    return new Vector3(min.X, center.Y, center.Z);
                default:
                    return center;
            }
        }

        /// <summary>
        /// A null name is looked up under a fixed key instead of throwing; an unknown name yields
        /// null, not the fallback texture.
        /// </summary>
        public Texture2D GetTexture(string name) => textures.TryGetValue(name ?? StringTable.t(), out var texture) ? texture : null;

        /// <summary>
        /// Reads the image straight from under the content root with Texture2D.FromStream; returns
        /// null for a missing file and for any exception while opening or decoding.
        /// </summary>
        private static Texture2D LoadTexture(ContentManager content, GraphicsDevice device, string relativePath)
        {
            try
            {
                var fullPath = System.IO.Path.Combine(content.RootDirectory, relativePath);
                if (!System.IO.File.Exists(fullPath))
                    return null;
                // The using block closes the file once the texture has been created from it.
                using (var stream = System.IO.File.OpenRead(fullPath))
                    return Texture2D.FromStream(device, stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses a mesh name of the form texture, color and an optional part, split on a fixed
        /// separator string. Names with fewer than two tokens, or whose first token is not a tag
        /// texture name, leave the MeshInfo untagged with its defaults.
        /// </summary>
        private void ApplyMeshTag(string meshName, MeshInfo info)
        {
            if (string.IsNullOrEmpty(meshName))
                return;
            var tokens = meshName.Split(new[] { StringTable.anq() }, StringSplitOptions.None);
            if (tokens.Length < 2)
                return;
            var textureName = tokens[0];
            // Because textures is only filled from TaggedTextureNames, this check catches listed
            // names whose file could not be loaded, and those meshes use the grey fallback.
            if (!textures.TryGetValue(textureName, out var texture))
            {
                if (Array.IndexOf(TaggedTextureNames, textureName) < 0)
                    return;
                texture = fallbackTexture;
            }

            info.IsTagged = true;
            info.MeshTexture = texture;
            // An unrecognized color token keeps the default white tint rather than failing.
            if (NamedColors.TryGetColor(tokens[1], out var tint))
                info.TintColor = tint.ToVector3();
            // Three specific texture names mark a mesh as highlighted, which DrawModel uses for
            // emissive glow and for the glowColor override.
            info.IsHighlighted = textureName == StringTable.anR() || textureName == StringTable.gu() || textureName == StringTable.abF();
            // Without a third token the part stays Flags2.A, the value set when the MeshInfo was
            // created.
            if (tokens.Length >= 3)
            {
                var partName = tokens[2];
                // Everything from the first dot on is dropped, then everything from the first
                // underscore unless the underscore is the first character; a token abc_L.001
                // becomes abc_L and then abc, while _abc is kept whole.
                var dot = partName.IndexOf('.');
                if (dot >= 0)
                    partName = partName.Substring(0, dot);
                var underscore = partName.IndexOf('_');
                if (underscore > 0)
                    partName = partName.Substring(0, underscore);
                // Each case compares against a table string with ordinal equality; the { } pattern
                // matches any non-null value, and Split never yields null. An unmatched part name
                // falls back to Flags2.A.
                switch (partName)
                {
                    case { } when partName == StringTable.anr():
                        info.Part = Flags2.a;
                        break;
                    case { } when partName == StringTable.anX():
                        info.Part = Flags2.B;
                        break;
                    case { } when partName == StringTable.aOc():
                        info.Part = Flags2.b;
                        break;
                    case { } when partName == StringTable.anx():
                        info.Part = Flags2.C;
                        break;
                    case { } when partName == StringTable.anS():
                        info.Part = Flags2.c;
                        break;
                    case { } when partName == StringTable.anY():
                        info.Part = Flags2.D;
                        break;
                    case { } when partName == StringTable.ans():
                        info.Part = Flags2.d;
                        break;
                    case { } when partName == StringTable.anT():
                        info.Part = Flags2.E;
                        break;
                    case { } when partName == StringTable.anV():
                        info.Part = Flags2.e;
                        break;
                    case { } when partName == StringTable.ant():
                        info.Part = Flags2.F;
                        break;
                    case { } when partName == StringTable.anU():
                        info.Part = Flags2.f;
                        break;
                    case { } when partName == StringTable.anu():
                        info.Part = Flags2.G;
                        break;
                    case { } when partName == StringTable.any():
                        info.Part = Flags2.g;
                        break;
                    case { } when partName == StringTable.anZ():
                        info.Part = Flags2.H;
                        break;
                    case { } when partName == StringTable.anv():
                        info.Part = Flags2.h;
                        break;
                    case { } when partName == StringTable.anW():
                        info.Part = Flags2.I;
                        break;
                    case { } when partName == StringTable.aOd():
                        info.Part = Flags2.i;
                        break;
                    case { } when partName == StringTable.anw():
                        info.Part = Flags2.J;
                        break;
                    case { } when partName == StringTable.anz():
                        info.Part = Flags2.j;
                        break;
                    case { } when partName == StringTable.aOA():
                        info.Part = Flags2.K;
                        break;
                    case { } when partName == StringTable.aOD():
                        info.Part = Flags2.k;
                        break;
                    case { } when partName == StringTable.aOa():
                        info.Part = Flags2.L;
                        break;
                    case { } when partName == StringTable.aOB():
                        info.Part = Flags2.l;
                        break;
                    case { } when partName == StringTable.aOb():
                        info.Part = Flags2.M;
                        break;
                    case { } when partName == StringTable.aOC():
                        info.Part = Flags2.m;
                        break;
                    default:
                        info.Part = Flags2.A;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false for a null name instead of looking it up.
        /// </summary>
        public bool HasModel(string name) => name != null && models.ContainsKey(name);

        /// <summary>Native height of a cataloged model; 1 when unknown.</summary>
        public float GetModelHeight(string name) => models.TryGetValue(name, out var entry) ? entry.Height : 1f;

        /// <summary>Native longer horizontal extent — the footprint basis; 1 when unknown.</summary>
        public float GetModelWidth(string name) => models.TryGetValue(name, out var entry) ? entry.Width : 1f;

        /// <summary>
        /// Highest model surface under a world X/Z point, using the model's own
        /// triangles under the given world matrix. Triangles are cached once per model.
        /// Returns false when nothing lies under the point.
        /// </summary>
        public bool TryGetHeightAt(State state, Matrix world, float x, float z, out float height)
        {
            // float.MinValue marks "no hit", so any real surface height, however low, replaces it.
            height = float.MinValue;
            if (!models.TryGetValue(ModelFileName(state), out var entry))
                return false;
            // Triangles are built once per model on the first query and kept in model space, so
            // each later query only has to apply the world matrix.
            if (entry.Triangles == null)
            {
                var vertices = new List<Vector3>();
                foreach (var mesh in entry.Model.Meshes)
                foreach (var part in mesh.MeshParts)
                {
                    var buffer = part.VertexBuffer;
                    // Positions are read from the raw vertex bytes using the declaration's stride
                    // and the offset of its Position element, as three consecutive floats.
                    var stride = buffer.VertexDeclaration.VertexStride;
                    var positionOffset = -1;
                    // The loop keeps the offset of the last Position element it meets.
                    foreach (var element in buffer.VertexDeclaration.GetVertexElements())
                    {
                        if (element.VertexElementUsage != VertexElementUsage.Position)
                            continue;
                        positionOffset = element.Offset;
                    }

                    // A part without any Position element contributes no triangles.
                    if (positionOffset < 0)
                        continue;
                    var data = new byte[buffer.VertexCount * stride];
                    buffer.GetData(data);
                    // Only the part's own index range is used: PrimitiveCount*3 indices starting
                    // at StartIndex, so 10 triangles from StartIndex 30 take entries 30 to 59.
                    var indexCount = part.PrimitiveCount * 3;
                    var indices = new int[indexCount];
                    // 16-bit indices are widened to int one by one; 32-bit ones are copied as a
                    // block.
                    if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                    {
                        var shortIndices = new ushort[part.IndexBuffer.IndexCount];
                        part.IndexBuffer.GetData(shortIndices);
                        for (var n = 0; n < indexCount; n++)
                            indices[n] = shortIndices[part.StartIndex + n];
                    }
                    else
                    {
                        var intIndices = new int[part.IndexBuffer.IndexCount];
                        part.IndexBuffer.GetData(intIndices);
                        Array.Copy(intIndices, part.StartIndex, indices, 0, indexCount);
                    }

                    foreach (var index in indices)
                    {
                        // Indices are relative to the part's VertexOffset, so the byte offset is
                        // (VertexOffset + index) * stride + positionOffset; VertexOffset 4, index
                        // 2, stride 32 and position offset 0 give byte 192.
                        var offset = (part.VertexOffset + index) * stride + positionOffset;
                        var position = new Vector3(
                            BitConverter.ToSingle(data, offset),
                            BitConverter.ToSingle(data, offset + 4),
                            BitConverter.ToSingle(data, offset + 8));
                        vertices.Add(Vector3.Transform(position, entry.BoneTransforms[mesh.ParentBone.Index])); // mesh-local → model-local
                    }
                }

                // Each run of three consecutive entries is one triangle, matching the step of
                // three in the test loop.
                entry.Triangles = vertices.ToArray();
            }

            // Barycentric test of the point against each triangle.
            for (var tri = 0; tri + 2 < entry.Triangles.Length; tri += 3)
            {
                // Vertices are moved to world space on every call, so the cost of a query grows
                // with the model's triangle count.
                var p0 = Vector3.Transform(entry.Triangles[tri], world);
                var p1 = Vector3.Transform(entry.Triangles[tri + 1], world);
                var p2 = Vector3.Transform(entry.Triangles[tri + 2], world);
                // det is twice the signed area of the triangle projected onto X/Z; near-zero
                // values mean a vertical or degenerate triangle, which is skipped so the division
                // below never uses it.
                var det = (p1.Z - p2.Z) * (p0.X - p2.X) + (p2.X - p1.X) * (p0.Z - p2.Z);
                if (MathF.Abs(det) < 0.0001f)
                    continue;
                // Barycentric weights of (x,z) in the projected triangle: for p0=(0,0), p1=(1,0),
                // p2=(0,1) in X/Z and the point (0.25,0.25), det=1, w0=0.5, w1=0.25 and w2=0.25.
                var w0 = ((p1.Z - p2.Z) * (x - p2.X) + (p2.X - p1.X) * (z - p2.Z)) / det;
                var w1 = ((p2.Z - p0.Z) * (x - p2.X) + (p0.X - p2.X) * (z - p2.Z)) / det;
                var w2 = 1f - w0 - w1;
                // Any negative weight puts the point outside the triangle; a point on an edge has
                // a zero weight and still counts.
                if (w0 < 0f || w1 < 0f || w2 < 0f)
                    continue;
                // The surface Y is the weighted vertex Y; with vertex Y values 0, 2 and 4 the
                // example gives 1.5, and the highest hit over all triangles is kept.
                height = Math.Max(height, w0 * p0.Y + w1 * p1.Y + w2 * p2.Y);
            }

            // A point outside every triangle returns false, with height left at float.MinValue.
            return height != float.MinValue;
        }

        /// <summary>World transform for a model scaled to a height and centered on its footprint.</summary>
        public Matrix GetWorldMatrix(string name, float x, float z, float y, float height, float yaw)
        {
            // Unknown names get identity rather than an error.
            if (!models.TryGetValue(name, out var entry))
                return Matrix.Identity;
            // The scale maps native height to the requested one, so native 2 and requested 5 give
            // 2.5. The order normalizes, scales, yaws about Y and then translates, so the model
            // stands with its base at y and its footprint centered on x,z.
            var scale = height / entry.Height;
            return entry.Normalization * Matrix.CreateScale(scale) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(x, y, z);
        }

        /// <summary>
        /// World transform for a non-uniformly scaled model — the horizontal extent
        /// fills <paramref name="width" /> while the height stretches by <paramref name="heightScale" />.
        /// </summary>
        public Matrix GetScaledWorldMatrix(string name, float x, float z, float y, float width, float yaw, float heightScale = 1f)
        {
            if (!models.TryGetValue(name, out var entry))
                return Matrix.Identity;
            // The scale fits the longer horizontal extent to width, and Y is further multiplied by
            // heightScale floored at 0.001; native width 4, width 2 and heightScale 2 give scales
            // (0.5, 1, 0.5).
            var scale = width / entry.Width;
            return entry.Normalization * Matrix.CreateScale(scale, scale * Math.Max(0.001f, heightScale), scale) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(x, y, z);
        }

        /// <summary>World height of the model when scaled to <paramref name="width" />.</summary>
        public float GetScaleForWidth(string name, float width)
        {
            // Returns the requested width unchanged for an unknown model.
            if (!models.TryGetValue(name, out var entry))
                return width;
            // Native height times the width scale: native height 3, native width 4 and requested
            // width 2 give 1.5.
            return entry.Height * (width / entry.Width);
        }

        /// <summary>
        /// World transform for a model scaled to a height and tipped over about the X axis
        /// by <paramref name="tilt" /> (0..1 of a quarter turn).
        /// </summary>
        public Matrix GetTiltedWorldMatrix(string name, float x, float z, float y, float height, float yaw, float tilt = 1f)
        {
            if (!models.TryGetValue(name, out var entry))
                return Matrix.Identity;
            // tilt is clamped to 0..1 and multiplied by a quarter turn, so 0.5 tips by π/4; the
            // tip about X comes after scaling and before yaw, so the model tips in its own frame
            // and the result then turns by yaw.
            var scale = height / entry.Height;
            var angle = MathHelper.PiOver2 * MathHelper.Clamp(tilt, 0f, 1f);
            return entry.Normalization * Matrix.CreateScale(scale) * Matrix.CreateRotationX(-angle) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(x, y, z);
        }

        /// <summary>Bounding sphere over the model's bounds at the given scale.</summary>
        public BoundingSphere GetBoundingSphere(string name, float x, float z, float y, float scale)
        {
            // An unknown model gets a fixed 300-unit sphere at the base point.
            if (!models.TryGetValue(name, out var entry))
                return new BoundingSphere(new Vector3(x, y, z), 300f);
            // The box diagonal at this scale gives the diameter, and the center is raised by half
            // the height because normalization puts the base at y; size (2,4,4) at scale 0.5
            // becomes (1,2,2), giving radius 1.5 and center y+1.
            var size = (entry.Bounds.Max - entry.Bounds.Min) * scale;
            return new BoundingSphere(new Vector3(x, y + size.Y * 0.5f, z), size.Length() * 0.5f);
        }

        /// <summary>Bounding sphere for a model scaled to a height.</summary>
        public BoundingSphere GetBoundingSphereForHeight(string name, float x, float z, float y, float height)
        {
            // Converts the target height to a scale; an unknown model passes scale 1, but
            // GetBoundingSphere then returns its fixed sphere anyway.
            return GetBoundingSphere(name, x, z, y, models.TryGetValue(name, out var entry) ? height / entry.Height : 1f);
        }

        /// <summary>Bounding sphere for a model scaled by its longer footprint extent.</summary>
        public BoundingSphere GetBoundingSphereForWidth(string name, float x, float z, float y, float width)
        {
            // Same as the height version, but the scale comes from the longer horizontal extent.
            return GetBoundingSphere(name, x, z, y, models.TryGetValue(name, out var entry) ? width / entry.Width : 1f);
        }

        /// <summary>
        /// Each BasicEffect belongs to the loaded model and is shared by every draw of that model,
        /// so the values set here stay on it until the next draw overwrites them.
        /// </summary>
        public void DrawModel(string name, Matrix world, Matrix view, Matrix projection, Vector3 diffuse, Vector3 emissive,
            float time = 0f, float phase = 0f, Handler emitter = null, float alpha = 1f, Sample sample = default, Vector3 glowColor = default)
        {
            // Unknown names draw nothing.
            if (!models.TryGetValue(name, out var entry))
                return;
            var model = entry.Model;
            // The brightest diffuse channel scales the highlight glow, so darker draws also glow
            // less.
            var brightness = Math.Max(diffuse.X, Math.Max(diffuse.Y, diffuse.Z));
            // Uniform scale of the world transform.
            var worldScale = new Vector3(world.M11, world.M12, world.M13).Length();
            // Rig overlay computed once, outside the per-mesh loop.
            var overlay = sample.A ? ComputeBodyOverlay(sample, entry.Height) : Matrix.Identity;
            // Meshes and MeshInfos share indices, as set up in LoadContent.
            for (var index = 0; index < model.Meshes.Count; index++)
            {
                var mesh = model.Meshes[index];
                var info = entry.MeshInfos[index];
                // Flags2.d and Flags2.E meshes share one idle phase so they sway in step; other
                // meshes get a phase staggered by 0.61 radians per mesh index, so mesh 3 adds
                // 1.83.
                var isSwaying = info.Part == Flags2.d || info.Part == Flags2.E;
                // Row-vector order: the animation runs in model space first, then the mesh's bone
                // transform, then world. When sample.A is set, every mesh takes the rig path with
                // the stagger, followed by the shared body overlay; otherwise the idle path runs.
                var meshWorld = (sample.A ? ComputeRigTransform(info, entry, sample, phase + index * 0.61f) * overlay : ComputeIdleTransform(info, entry, time, isSwaying ? phase : phase + index * 0.61f))
                    * entry.BoneTransforms[mesh.ParentBone.Index] * world;
                // glowColor replaces the tint only for highlighted meshes and only when non-zero,
                // so default draws keep the tag color.
                var tint = info.IsHighlighted && glowColor != Vector3.Zero ? glowColor : info.TintColor;
                var meshEmissive = emissive;
                if (info.IsTagged && info.IsHighlighted)
                {
                    // Highlighted Flags2.C meshes pulse between 0.22 and 0.52 in glow strength,
                    // while other highlighted meshes use a steady 0.3; with brightness 1 and a
                    // white tint, the steady case adds 0.3 to each emissive channel.
                    var glow = info.Part == Flags2.C ? 0.22f + 0.3f * (0.5f + 0.5f * MathF.Sin(time * 2.6f + phase + index * 0.7f)) : 0.3f;
                    meshEmissive += tint * (glow * brightness);
                }

                // The sampler is set per mesh because tagged and untagged meshes need different
                // addressing: wrap for tagged, clamp otherwise.
                if (graphicsDevice != null)
                    graphicsDevice.SamplerStates[0] = info.IsTagged ? SamplerState.PointWrap : SamplerState.PointClamp;
                // Only BasicEffect parts are configured; parts with any other effect draw with
                // whatever state they already hold.
                for (var partIndex = 0; partIndex < mesh.MeshParts.Count; partIndex++)
                    if (mesh.MeshParts[partIndex].Effect is BasicEffect effect)
                    {
                        effect.World = meshWorld;
                        effect.View = view;
                        effect.Projection = projection;
                        // Untagged meshes use the group's default texture and the plain diffuse;
                        // tagged ones multiply their tint into the diffuse.
                        effect.Texture = info.IsTagged ? info.MeshTexture : entry.DefaultTexture;
                        effect.DiffuseColor = info.IsTagged ? tint * diffuse : diffuse;
                        effect.EmissiveColor = meshEmissive;
                        effect.Alpha = alpha;
                    }

                // The emitter runs after the mesh is drawn and uses the same meshWorld, so the
                // reported point follows the animation.
                mesh.Draw();
                // Emitter parts report their world position and size to the callback.
                if (info.Part == Flags2.D && emitter != null)
                {
                    // The mesh's top center is moved into world space; the size is its wider
                    // horizontal extent times the length of world's first row, which equals the
                    // uniform scale, so size X 0.4 at scale 2.5 gives 1.
                    var emitPosition = Vector3.Transform(info.TopCenter, meshWorld);
                    var emitSize = Math.Max(info.Size.X, info.Size.Z) * worldScale;
                    emitter(emitPosition, emitSize, info.TintColor);
                }
            }
        }

        private static bool IsLegPart(Flags2 part)
            => part == Flags2.f || part == Flags2.G || part == Flags2.g || part == Flags2.H || part == Flags2.L || part == Flags2.l;

        /// <summary>Applies <paramref name="transform" /> around the pivot <paramref name="pivot" />.</summary>
        private static Matrix Pivot(Vector3 pivot, Matrix transform)
            => Matrix.CreateTranslation(-pivot) * transform * Matrix.CreateTranslation(pivot);

        /// <summary>Smoothstep between two progress values, 0..1 in and out.</summary>
        private static float SmoothStep(float from, float to, float value)
        {
            // Clamped to 0..1 before the cubic, so values outside the window hold at the ends;
            // with from 0, to 1 and value 0.25 the result is 0.15625.
            var t = MathHelper.Clamp((value - from) / (to - from), 0f, 1f);
            return t * t * (3f - 2f * t);
        }

        /// <summary>Ease-out (cubic) over a progress window: fast start, gentle settle.</summary>
        private static float EaseOutCubic(float from, float to, float value)
        {
            // Same window and clamp as SmoothStep; halfway through, t=0.5 gives 1-0.125=0.875, so
            // most of the change happens early.
            var t = MathHelper.Clamp((value - from) / (to - from), 0f, 1f);
            var inverse = 1f - t;
            return 1f - inverse * inverse * inverse;
        }

        /// <summary>Keyframe curve: eases to the windup value, out to the peak value, then back to zero.</summary>
        private static float Keyframe(float progress, float windupEnd, float peakEnd, float windup, float peak)
            => MathHelper.Lerp(MathHelper.Lerp(MathHelper.Lerp(0f, windup, SmoothStep(0f, windupEnd, progress)), peak, EaseOutCubic(windupEnd, peakEnd, progress)), 0f, SmoothStep(peakEnd, 1f, progress));

        /// <summary>Pose for a stage at progress 0..1; neutral outside the stage.</summary>
        private static PoseValues ComputePose(Weight mode, float progress)
        {
            // All fields start at zero and stay there at progress 0, at 1 and beyond, so a
            // finished or unstarted stage has no effect.
            PoseValues pose;
            pose = default;
            if (progress <= 0f || progress >= 1f)
                return pose;
            // Bounce is the blend weight ComputeRigTransform uses to mix walk swing with the pose:
            // it rises over the first 12% of the stage and falls over the last 18%.
            pose.Bounce = SmoothStep(0f, 0.12f, progress) * (1f - SmoothStep(0.82f, 1f, progress));
            switch (mode)
            {
                case Weight.a:
                    // Keyframe nests three lerps: to the windup value by windupEnd, on to the peak
                    // by peakEnd with an ease-out, then back to zero by the end. With 0.32 and
                    // 0.52, progress 0.16 gives 0.8 (half of 1.6), 0.32 gives 1.6, and 0.52 gives
                    // -1.75.
                    pose.ShoulderPitch = Keyframe(progress, 0.32f, 0.52f, 1.6f, -1.75f);
                    pose.ShoulderRoll = Keyframe(progress, 0.32f, 0.52f, -0.7f, 0.65f);
                    pose.ElbowPitch = Keyframe(progress, 0.32f, 0.52f, -1.3f, -0.15f);
                    pose.ElbowRoll = Keyframe(progress, 0.32f, 0.52f, -0.7f, 0.9f);
                    pose.HipPitch = Keyframe(progress, 0.32f, 0.52f, 0.3f, -0.2f);
                    pose.HipRoll = Keyframe(progress, 0.32f, 0.52f, -0.9f, -0.4f);
                    pose.HeadPitch = Keyframe(progress, 0.32f, 0.52f, -0.1f, 0.3f);
                    pose.HeadRoll = Keyframe(progress, 0.32f, 0.52f, -0.45f, 0.5f);
                    pose.TailPitch = Keyframe(progress, 0.32f, 0.52f, 0.35f, -0.3f);
                    pose.BodyPitch = Keyframe(progress, 0.32f, 0.52f, -0.02f, 0.16f);
                    pose.Settle = Keyframe(progress, 0.32f, 0.52f, 0.02f, 0.06f);
                    break;
                case Weight.B:
                    pose.ShoulderPitch = Keyframe(progress, 0.42f, 0.62f, 2.1f, -1.25f);
                    pose.ShoulderRoll = Keyframe(progress, 0.42f, 0.62f, -0.25f, 0.1f);
                    pose.ElbowPitch = Keyframe(progress, 0.42f, 0.62f, -1f, -0.1f);
                    pose.ElbowRoll = Keyframe(progress, 0.42f, 0.62f, 1.7f, -1f);
                    pose.HipPitch = Keyframe(progress, 0.42f, 0.62f, 0.3f, 0f);
                    pose.HipRoll = Keyframe(progress, 0.42f, 0.62f, -1f, -0.2f);
                    pose.HeadPitch = Keyframe(progress, 0.42f, 0.62f, -0.25f, 0.42f);
                    pose.HeadRoll = Keyframe(progress, 0.42f, 0.62f, -0.15f, 0.15f);
                    pose.TailRoll = Keyframe(progress, 0.42f, 0.62f, -0.3f, 0.25f);
                    pose.BodyPitch = Keyframe(progress, 0.42f, 0.62f, -0.03f, 0.1f);
                    pose.Settle = Keyframe(progress, 0.42f, 0.62f, 0f, 0.12f);
                    break;
                case Weight.b:
                    pose.ShoulderPitch = Keyframe(progress, 0.44f, 0.6f, 2.2f, -1.3f);
                    pose.ShoulderRoll = Keyframe(progress, 0.44f, 0.6f, -0.35f, 0.15f);
                    pose.ElbowPitch = Keyframe(progress, 0.44f, 0.6f, -1.1f, -0.1f);
                    pose.ElbowRoll = Keyframe(progress, 0.44f, 0.6f, 1.2f, -0.6f);
                    pose.HipRoll = Keyframe(progress, 0.44f, 0.6f, -1.2f, -0.5f);
                    pose.HeadPitch = Keyframe(progress, 0.44f, 0.6f, -0.3f, 0.45f);
                    pose.HeadRoll = Keyframe(progress, 0.44f, 0.6f, -0.55f, 0.35f);
                    pose.TailRoll = Keyframe(progress, 0.44f, 0.6f, -0.35f, 0.3f);
                    // Lift follows a half sine over 0.1..0.6 of the stage and peaks at 0.12 when
                    // the smoothstep reaches 0.5, which happens at progress 0.35.
                    pose.Lift = MathF.Sin(SmoothStep(0.1f, 0.6f, progress) * MathF.PI) * 0.12f;
                    pose.BodyPitch = Keyframe(progress, 0.44f, 0.6f, -0.02f, 0.12f);
                    pose.Settle = Keyframe(progress, 0.44f, 0.6f, 0f, 0.14f);
                    break;
                case Weight.C:
                    // One pulse over the stage, back to zero for the recovery.
                    var envelope = SmoothStep(0f, 0.2f, progress) * (1f - SmoothStep(0.75f, 1f, progress));
                    // Fields driven by the envelope hold their full value between 0.2 and 0.75 of
                    // the stage, while the remaining fields still use Keyframe timing.
                    pose.ElbowRoll = -1.55f * envelope;
                    pose.HipPitch = 0.35f * envelope;
                    pose.HipRoll = -0.15f * envelope;
                    pose.ShoulderPitch = Keyframe(progress, 0.5f, 0.62f, -1.25f, -0.9f);
                    pose.ShoulderRoll = Keyframe(progress, 0.5f, 0.62f, 0.7f, 0.2f);
                    pose.ElbowPitch = Keyframe(progress, 0.5f, 0.62f, -2.3f, -0.5f);
                    pose.HeadRoll = -0.6f * envelope;
                    pose.HeadPitch = Keyframe(progress, 0.5f, 0.62f, 0.04f, 0.1f);
                    pose.TailPitch = 0.65f * envelope;
                    pose.BodyPitch = Keyframe(progress, 0.5f, 0.62f, -0.04f, 0.03f);
                    pose.Settle = 0.03f * envelope;
                    break;
                case Weight.c:
                    pose.ShoulderPitch = Keyframe(progress, 0.34f, 0.58f, 1.5f, -1.55f);
                    pose.ShoulderRoll = Keyframe(progress, 0.34f, 0.58f, -1f, 0.95f);
                    pose.ElbowPitch = Keyframe(progress, 0.34f, 0.58f, -0.6f, -0.3f);
                    pose.ElbowRoll = Keyframe(progress, 0.34f, 0.58f, -0.5f, 0.7f);
                    pose.HipPitch = Keyframe(progress, 0.34f, 0.58f, 0.4f, -0.4f);
                    pose.HipRoll = Keyframe(progress, 0.34f, 0.58f, -1.1f, -0.6f);
                    pose.HeadPitch = Keyframe(progress, 0.34f, 0.58f, -0.05f, 0.25f);
                    pose.HeadRoll = Keyframe(progress, 0.34f, 0.58f, -0.6f, 0.65f);
                    pose.TailPitch = Keyframe(progress, 0.34f, 0.58f, 0.4f, -0.4f);
                    // Spin reaches two full turns (4π) at progress 0.6 and holds there until the
                    // stage ends, when ComputePose returns neutral again.
                    pose.Spin = SmoothStep(0f, 0.6f, progress) * MathHelper.TwoPi * 2f;
                    pose.BodyPitch = Keyframe(progress, 0.34f, 0.58f, -0.02f, 0.14f);
                    pose.Settle = Keyframe(progress, 0.34f, 0.58f, 0.03f, 0.05f);
                    break;
                // Any other Weight value uses this generic curve set rather than failing.
                default:
                    pose.ShoulderPitch = Keyframe(progress, 0.38f, 0.58f, 1.1f, -1.7f);
                    pose.ShoulderRoll = Keyframe(progress, 0.38f, 0.58f, -0.55f, 0.45f);
                    pose.ElbowPitch = Keyframe(progress, 0.38f, 0.58f, -0.5f, -0.1f);
                    pose.ElbowRoll = Keyframe(progress, 0.38f, 0.58f, -0.4f, 0.6f);
                    pose.HipRoll = Keyframe(progress, 0.38f, 0.58f, -0.6f, -0.3f);
                    pose.HeadPitch = Keyframe(progress, 0.38f, 0.58f, -0.12f, 0.24f);
                    pose.HeadRoll = Keyframe(progress, 0.38f, 0.58f, -0.35f, 0.35f);
                    pose.TailRoll = Keyframe(progress, 0.38f, 0.58f, -0.1f, 0.12f);
                    pose.BodyPitch = Keyframe(progress, 0.38f, 0.58f, -0.02f, 0.09f);
                    pose.Settle = Keyframe(progress, 0.38f, 0.58f, 0f, 0.04f);
                    break;
            }

            return pose;
        }

        /// <summary>Whole-body overlay for a sample: bob, roll, lift and forward lean.</summary>
        private static Matrix ComputeBodyOverlay(Sample sample, float height)
        {
            // Uses the same pose as the per-part rig, so body lift and lean stay in step with the
            // limbs.
            var intensity = sample.a;
            var stride = sample.mxp;
            var pose = ComputePose(sample.Mode, sample.B);
            // abs(sin) gives two bobs per stride cycle while roll follows plain sin once per
            // cycle; with intensity 1 and stride π/2, bob is 0.05 and roll 0.035 radians.
            var bob = MathF.Abs(MathF.Sin(stride)) * 0.05f * intensity;
            var roll = MathF.Sin(stride) * 0.035f * intensity;
            // The offsets are fractions of native height because the overlay is applied before the
            // bone and world transforms; native height 2, the bob above and no pose lift or settle
            // raise the model by 0.1.
            var lift = (bob + pose.Lift - pose.Settle * 0.55f) * height;
            // BodyPitch shifts the body along Z here rather than rotating it.
            return Matrix.CreateRotationZ(roll) * Matrix.CreateTranslation(0f, lift, pose.BodyPitch * height);
        }

        /// <summary>Anchor point of the part <paramref name="part" />, falling back when the model has no such part.</summary>
        private static Vector3 GetAnchor(ModelEntry entry, Flags2 part, Vector3 fallback)
        {
            // Lets a part pivot on another part's anchor when the model has that part, or on the
            // caller's point when it does not.
            return entry.BoneAnchors.TryGetValue(part, out var anchor) ? anchor : fallback;
        }

        /// <summary>Per-part transform while a stage plays: walk cycle blended with the stage pose.</summary>
        private static Matrix ComputeRigTransform(MeshInfo info, ModelEntry entry, Sample sample, float phaseOffset)
        {
            // stride, intensity and time come from sample members and drive every part's motion
            // below.
            var stride = sample.mxp;
            var intensity = sample.a;
            var time = sample.b;
            var pose = ComputePose(sample.Mode, sample.B);

            // blend is the pose's Bounce weight: 0 gives pure walk motion and 1 gives pure stage
            // pose.
            var blend = pose.Bounce;
            // The body pivot is the Flags2.e anchor, or this mesh's own offset when the model has
            // no such part, so the body rotation still has a center.
            var bodyPivot = GetAnchor(entry, Flags2.e, info.Offset);
            // Models not counted tall get reduced body pitch and yaw: 0.25 of the walk term, and
            // 0.35 or 0.4 of the pose term.
            var headFactor = entry.IsTall ? 1f : 0.25f;
            var bodyPitch = (0.22f * intensity + 0.02f * MathF.Sin(time * 1.3f + phaseOffset)) * headFactor + pose.HeadPitch * (entry.IsTall ? 1f : 0.35f);
            var bodyYaw = MathF.Sin(stride) * 0.13f * intensity * headFactor + pose.HeadRoll * (entry.IsTall ? 1f : 0.4f);
            // Breathing scales X and Z by up to 1.5% and fades out as intensity reaches 1.
            var breathe = 1f + 0.015f * MathF.Sin(time * 2.2f + phaseOffset) * (1f - intensity);
            // body is the shared parent transform: most parts apply their own motion first and
            // multiply by body last, so they follow the body's rotation.
            var body = Pivot(bodyPivot, Matrix.CreateScale(breathe, 1f, breathe) * Matrix.CreateRotationY(bodyYaw) * Matrix.CreateRotationX(bodyPitch));
            switch (info.Part)
            {
                case Flags2.e:
                    return body;
                case Flags2.f:
                case Flags2.G:
                case Flags2.g:
                case Flags2.H:
                    // Flags2.f and Flags2.H swing on stride while Flags2.G and Flags2.g swing half
                    // a cycle later, so the pairs alternate; Settle bends all four together by 2.6
                    // radians per unit. These parts and the two below do not follow body.
                    var legSwing = -MathF.Sin(info.Part == Flags2.f || info.Part == Flags2.H ? stride : stride + MathF.PI) * 0.75f * intensity - pose.Settle * 2.6f;
                    return Pivot(info.Offset, Matrix.CreateRotationX(legSwing));
                case Flags2.L:
                case Flags2.l:
                    var isLeftLeg = info.Part == Flags2.L;
                    var legPhase = isLeftLeg ? stride : stride + MathF.PI;
                    var upperLegSwing = -MathF.Sin(legPhase) * 0.75f * intensity - pose.Settle * 2.6f;
                    var backSwing = MathF.Max(0f, MathF.Cos(legPhase)); // backward leg only
                    // The knee bends most while the leg swings back (cosine of its phase
                    // positive), plus a constant 0.12 at full intensity; intensity 1 and phase 0
                    // give 0.12+1.15 = 1.27 radians.
                    var kneeBend = intensity * (0.12f + 1.15f * backSwing * backSwing) + pose.Settle * 5.2f;
                    var hipAnchor = GetAnchor(entry, isLeftLeg ? Flags2.f : Flags2.G, info.Offset);
                    // The knee rotation about the mesh's own offset comes first, then the upper
                    // swing about the Flags2.f or Flags2.G anchor, so the upper motion carries the
                    // lower leg.
                    return Pivot(info.Offset, Matrix.CreateRotationX(kneeBend)) * Pivot(hipAnchor, Matrix.CreateRotationX(upperLegSwing));
                case Flags2.h:
                case Flags2.I:
                case Flags2.M:
                case Flags2.m:
                    // Flags2.h and Flags2.M use the stride phase, while Flags2.I and Flags2.m are
                    // half a cycle later. The h/M side takes its pose from ElbowRoll, HipPitch and
                    // HipRoll, and the I/m side from ShoulderPitch, ShoulderRoll and ElbowPitch.
                    var isRightArm = info.Part == Flags2.h || info.Part == Flags2.M;
                    var armPhase = isRightArm ? stride : stride + MathF.PI;
                    var armSwing = MathF.Sin(armPhase) * 0.6f * intensity + MathF.Sin(time * 1.5f + phaseOffset + (isRightArm ? 0f : 1f)) * 0.05f;
                    // The forearm always bends at least 0.2 radians, plus up to 1.25 at full
                    // intensity during the half cycle where the sine of its phase is negative.
                    var armBend = -(0.2f + intensity * (0.75f + 0.5f * MathF.Max(0f, -MathF.Sin(armPhase))));
                    var armPitch = MathHelper.Lerp(armSwing, isRightArm ? pose.ElbowRoll : pose.ShoulderPitch, blend);
                    var armYaw = (isRightArm ? pose.HipPitch : pose.ShoulderRoll) * blend;
                    var foreArmPitch = MathHelper.Lerp(armBend, isRightArm ? pose.HipRoll : pose.ElbowPitch, blend);
                    var shoulderTransform = Pivot(GetAnchor(entry, isRightArm ? Flags2.h : Flags2.I, info.Offset), Matrix.CreateRotationX(armPitch) * Matrix.CreateRotationY(armYaw));
                    // Flags2.h and Flags2.I rotate only at the shoulder; Flags2.M and Flags2.m add
                    // a forearm rotation about their own offset before the shoulder transform, so
                    // the shoulder carries them.
                    if (info.Part == Flags2.h || info.Part == Flags2.I)
                        return shoulderTransform * body;
                    return Pivot(info.Offset, Matrix.CreateRotationX(foreArmPitch)) * shoulderTransform * body;
                case Flags2.i:
                    // Meshes tagged Flags2.i copy the I/m side's motion, using the Flags2.I anchor
                    // as shoulder and the Flags2.m anchor as elbow, with this mesh's offset as the
                    // fallback.
                    var heldPhase = stride + MathF.PI;
                    var heldSwing = MathF.Sin(heldPhase) * 0.6f * intensity + MathF.Sin(time * 1.5f + phaseOffset + 1f) * 0.05f;
                    var heldBend = -(0.2f + intensity * (0.75f + 0.5f * MathF.Max(0f, -MathF.Sin(heldPhase))));
                    var heldPitch = MathHelper.Lerp(heldSwing, pose.ShoulderPitch, blend);
                    var heldYaw = pose.ShoulderRoll * blend;
                    var heldForeArmPitch = MathHelper.Lerp(heldBend, pose.ElbowPitch, blend);
                    var heldShoulder = GetAnchor(entry, Flags2.I, info.Offset);
                    var heldElbow = GetAnchor(entry, Flags2.m, heldShoulder);
                    var heldShoulderTransform = Pivot(heldShoulder, Matrix.CreateRotationX(heldPitch) * Matrix.CreateRotationY(heldYaw));
                    // Spin turns the mesh about its own center before the arm chain moves it; zero
                    // spin skips the extra matrix.
                    var spinTransform = pose.Spin != 0f ? Pivot(info.Center, Matrix.CreateRotationY(pose.Spin)) : Matrix.Identity;
                    return spinTransform * Pivot(heldElbow, Matrix.CreateRotationX(heldForeArmPitch)) * heldShoulderTransform * body;
                case Flags2.F:
                    var headPivot = info.Offset;
                    // Nods twice per stride cycle; pose.TailRoll feeds the pitch here and
                    // pose.TailPitch feeds the yaw.
                    var headPitch = -0.12f * intensity + MathF.Sin(stride * 2f) * 0.04f * intensity + MathF.Sin(time * 1.1f + phaseOffset) * 0.03f + pose.TailRoll;
                    var headYaw = -MathF.Sin(stride) * 0.1f * intensity + MathF.Sin(time * 0.7f + phaseOffset) * 0.15f * (1f - intensity) + pose.TailPitch;
                    return Pivot(headPivot, Matrix.CreateRotationX(headPitch) * Matrix.CreateRotationY(headYaw)) * body;
                case Flags2.k:
                    // Closed Flags2.k meshes only follow the body; open ones repeat the Flags2.F
                    // motion about the Flags2.F anchor, so the two move together.
                    if (!info.IsOpen)
                        return body;
                    var maskPivot = GetAnchor(entry, Flags2.F, info.Center);
                    var maskPitch = -0.12f * intensity + MathF.Sin(stride * 2f) * 0.04f * intensity + MathF.Sin(time * 1.1f + phaseOffset) * 0.03f + pose.TailRoll;
                    var maskYaw = -MathF.Sin(stride) * 0.1f * intensity + MathF.Sin(time * 0.7f + phaseOffset) * 0.15f * (1f - intensity) + pose.TailPitch;
                    return Pivot(maskPivot, Matrix.CreateRotationX(maskPitch) * Matrix.CreateRotationY(maskYaw)) * body;
                case Flags2.J:
                    // Yaw oscillation that mixes time, half the stride and half the pose's
                    // HeadRoll.
                    return Pivot(info.Offset, Matrix.CreateRotationY(MathF.Sin(time * 2.5f + stride * 0.5f + phaseOffset) * 0.3f + pose.HeadRoll * 0.5f)) * body;
                case Flags2.j:
                case Flags2.K:
                    // sample.C at zero or below turns the wag off; otherwise it multiplies time
                    // and sample.c scales the angle, mirrored between Flags2.j and Flags2.K.
                    if (sample.C <= 0f)
                        return body;
                    var isRightSide = info.Part == Flags2.j;
                    var wag = MathF.Sin(time * sample.C + phaseOffset * 0.1f) * sample.c;
                    return Pivot(info.Offset, Matrix.CreateRotationZ(isRightSide ? wag : -wag)) * body;
                default:
                    return body;
            }
        }

        /// <summary>Idle sway, spin, bob and pulse for animated parts.</summary>
        private static Matrix ComputeIdleTransform(MeshInfo info, ModelEntry entry, float time, float phaseOffset)
        {
            // Used when no rig sample is active; parts outside the listed cases stay still.
            switch (info.Part)
            {
                case Flags2.d:
                case Flags2.E:
                    // Two sines at different rates give an irregular sway of up to 0.08 radians
                    // about Z, plus a nod of up to 0.045 radians about X.
                    var sway = MathF.Sin(time * 0.8f + phaseOffset) * 0.06f + MathF.Sin(time * 2.1f + phaseOffset * 1.7f) * 0.02f;
                    var nod = MathF.Sin(time * 0.6f + phaseOffset * 1.3f + 1f) * 0.045f;
                    var swayTransform = Matrix.CreateRotationZ(sway) * Matrix.CreateRotationX(nod);
                    if (info.Part == Flags2.E)
                    {
                        // The twist and pulse phases include the mesh center, so separate Flags2.E
                        // meshes that share one phase still move out of step.
                        var twist = MathF.Sin(time * 2.6f + phaseOffset + info.Center.X * 3f + info.Center.Z * 2f) * 0.07f;
                        var pulse = 1f + 0.025f * MathF.Sin(time * 3.1f + phaseOffset + info.Center.Y * 2f);
                        // Twist and pulse act about the mesh center before the shared sway.
                        return Pivot(info.Center, Matrix.CreateRotationY(twist) * Matrix.CreateScale(pulse)) * swayTransform;
                    }

                    return swayTransform;
                case Flags2.a:
                    // Spins about a vertical axis through the mesh center at 0.9 radians per unit
                    // of time.
                    return Matrix.CreateTranslation(-info.Center) * Matrix.CreateRotationY(time * 0.9f + phaseOffset) * Matrix.CreateTranslation(info.Center);
                case Flags2.B:
                    // Spins faster and bobs by up to 5% of the model's native height.
                    return Matrix.CreateTranslation(-info.Center) * Matrix.CreateRotationY(time * 1.3f + phaseOffset)
                           * Matrix.CreateTranslation(info.Center + Vector3.Up * (MathF.Sin(time * 1.7f + phaseOffset) * 0.05f * entry.Height));
                case Flags2.b:
                    // Bob only, up to 3% of native height.
                    return Matrix.CreateTranslation(Vector3.Up * (MathF.Sin(time * 1.9f + phaseOffset) * 0.03f * entry.Height));
                case Flags2.C:
                    var glowPulse = 1f + 0.03f * MathF.Sin(time * 2.6f + phaseOffset);
                    // Scales by up to ±3% about the mesh center.
                    return Matrix.CreateTranslation(-info.Center) * Matrix.CreateScale(glowPulse) * Matrix.CreateTranslation(info.Center);
                case Flags2.c:
                    var swing = MathF.Sin(time * 1.4f + phaseOffset) * 0.07f; // ±4°
                    // Swings about the axis along the mesh's longer horizontal side, pivoting at
                    // its top center, so a mesh narrower in X than in Z rotates about X.
                    var rotation = info.Size.X < info.Size.Z ? Matrix.CreateRotationX(swing) : Matrix.CreateRotationZ(swing);
                    return Matrix.CreateTranslation(-info.TopCenter) * rotation * Matrix.CreateTranslation(info.TopCenter);
                default:
                    return Matrix.Identity;
            }
        }

        /// <summary>Overloads keyed by state, resolved through the model file name.</summary>
        public bool HasModel(State state)
        {
            return HasModel(ModelFileName(state));
        }

        public float GetModelHeight(State state)
        {
            return GetModelHeight(ModelFileName(state));
        }

        public float GetModelWidth(State state)
        {
            return GetModelWidth(ModelFileName(state));
        }

        public Matrix GetWorldMatrix(State state, float x, float z, float y, float height, float yaw)
        {
            return GetWorldMatrix(ModelFileName(state), x, z, y, height, yaw);
        }

        /// <summary>
        /// Unlike the string overload, the last argument here is a target height, not a scale, and
        /// it is routed to GetBoundingSphereForHeight.
        /// </summary>
        public BoundingSphere GetBoundingSphere(State state, float x, float z, float y, float height)
        {
            return GetBoundingSphereForHeight(ModelFileName(state), x, z, y, height);
        }

        /// <summary>
        /// The parameter order differs from the string overload, with alpha before time; no emitter
        /// and a default sample are passed, so meshes always take the idle path.
        /// </summary>
        public void DrawModel(State state, Matrix world, Matrix view, Matrix projection, Vector3 diffuse, Vector3 emissive, float alpha = 1f,
            float time = 0f, float phase = 0f, Vector3 glowColor = default)
        {
            DrawModel(ModelFileName(state), world, view, projection, diffuse, emissive, time, phase, null, alpha, default, glowColor);
        }

        /// <summary>
        /// Fixed two-light shading for every mesh; <paramref name="keepVertexColors" /> enables
        /// the meshes' vertex colors and a specular highlight chosen by texture name.
        /// </summary>
        private static void ConfigureEffects(Model model, bool keepVertexColors)
        {
            // Runs once per model at load; DrawModel later overwrites the per-draw colors and
            // matrices but not the lights set here.
            foreach (var mesh in model.Meshes)
            foreach (var part in mesh.MeshParts)
                if (part.Effect is BasicEffect effect)
                {
                    effect.TextureEnabled = true;
                    // Vertex colors are enabled only when the part's declaration has a Color
                    // element and the caller asked to keep them.
                    var hasColors = false;
                    foreach (var element in part.VertexBuffer.VertexDeclaration.GetVertexElements())
                    {
                        if (element.VertexElementUsage != VertexElementUsage.Color)
                            continue;
                        hasColors = true;
                    }

                    effect.VertexColorEnabled = keepVertexColors && hasColors;
                    effect.LightingEnabled = true;
                    effect.PreferPerPixelLighting = false;
                    // EnableDefaultLighting is called first and then overridden, so the values
                    // below win, and the third light is switched off.
                    effect.EnableDefaultLighting();
                    effect.AmbientLightColor = new Vector3(0.46f);
                    effect.DirectionalLight0.Enabled = true;
                    // The main light comes from above at an angle and the weaker second light from
                    // the opposite side; neither has specular unless the prefix case below turns
                    // on the main light's specular.
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(-0.45f, -1f, 0.35f));
                    effect.DirectionalLight0.DiffuseColor = new Vector3(0.78f);
                    effect.DirectionalLight0.SpecularColor = Vector3.Zero;
                    effect.DirectionalLight1.Enabled = true;
                    effect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(0.6f, -0.3f, -0.7f));
                    effect.DirectionalLight1.DiffuseColor = new Vector3(0.22f);
                    effect.DirectionalLight1.SpecularColor = Vector3.Zero;
                    effect.DirectionalLight2.Enabled = false;
                    effect.SpecularColor = Vector3.Zero;
                    effect.SpecularPower = 1f;
                    if (keepVertexColors)
                    {
                        // Specular strength by texture name.
                        var textureName = mesh.Name.Split(new[] { StringTable.anq() }, StringSplitOptions.None)[0];
                        // Five texture names get specular strengths from 0.28 down to 0.04, and
                        // all others get 0; the two strongest also use the sharper power of 24.
                        var specular = textureName == StringTable.aOE() ? 0.28f : textureName == StringTable.gu() ? 0.22f : textureName == StringTable.aOe() ? 0.16f : textureName == StringTable.aOF() ? 0.1f : textureName == StringTable.aOf() ? 0.04f : 0f;
                        effect.SpecularColor = new Vector3(specular);
                        effect.SpecularPower = textureName == StringTable.aOE() || textureName == StringTable.gu() ? 24f : 12f;
                        effect.DirectionalLight0.SpecularColor = new Vector3(0.65f);
                    }
                    // Diffuse and emissive are set again per draw.
                    effect.DiffuseColor = Vector3.One;
                    effect.EmissiveColor = Vector3.Zero;
                }
        }

        /// <summary>
        /// Returns the whole-model box in model space after bone transforms, filling each MeshInfo
        /// slot on the way with that mesh's center, top center, size, min and max. Null slots get a
        /// new MeshInfo, so this is where LoadContent's MeshInfos are created.
        /// </summary>
        private static BoundingBox ComputeBounds(Model model, Matrix[] boneTransforms, MeshInfo[] infos)
        {
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);
            var hasAny = false;
            for (var meshIndex = 0; meshIndex < model.Meshes.Count; meshIndex++)
            {
                var mesh = model.Meshes[meshIndex];
                var transform = boneTransforms[mesh.ParentBone.Index];
                var meshMin = new Vector3(float.MaxValue);
                var meshMax = new Vector3(float.MinValue);
                var found = false;
                // Each part sits in its own try, so one unreadable buffer does not drop the other
                // parts of the mesh.
                foreach (var part in mesh.MeshParts)
                    try
                    {
                        var buffer = part.VertexBuffer;
                        var declaration = buffer.VertexDeclaration;
                        var stride = declaration.VertexStride;
                        var positionOffset = -1;
                        // Stops at the first Position element.
                        foreach (var element in declaration.GetVertexElements())
                        {
                            if (element.VertexElementUsage != VertexElementUsage.Position)
                                continue;
                            positionOffset = element.Offset;
                            break;
                        }

                        if (positionOffset < 0)
                            continue;
                        var data = new byte[buffer.VertexCount * stride];
                        buffer.GetData(data);
                        // Only the part's vertex range is scanned, clamped to the buffer length;
                        // VertexOffset 100, NumVertices 50 and VertexCount 120 scan vertices 100
                        // to 119.
                        var end = Math.Min(buffer.VertexCount, part.VertexOffset + part.NumVertices);
                        for (var vertex = part.VertexOffset; vertex < end; vertex++)
                        {
                            var offset = vertex * stride + positionOffset;
                            var position = new Vector3(
                                BitConverter.ToSingle(data, offset),
                                BitConverter.ToSingle(data, offset + 4),
                                BitConverter.ToSingle(data, offset + 8));
                            position = Vector3.Transform(position, transform);
                            meshMin = Vector3.Min(meshMin, position);
                            meshMax = Vector3.Max(meshMax, position);
                            found = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Unreadable buffers fall through to the bounding-sphere estimate below.
                    }

                // A mesh with no readable vertices falls back to a cube around its transformed
                // bounding sphere, so every mesh still gets bounds.
                if (!found)
                {
                    var sphere = mesh.BoundingSphere.Transform(transform);
                    meshMin = sphere.Center - new Vector3(sphere.Radius);
                    meshMax = sphere.Center + new Vector3(sphere.Radius);
                }

                // The ref writes a new MeshInfo back into the array, so the later steps find it.
                ref var slot = ref infos[meshIndex];
                var info = slot ?? (slot = new MeshInfo());
                info.Center = (meshMin + meshMax) * 0.5f;
                info.TopCenter = new Vector3(info.Center.X, meshMax.Y, info.Center.Z);
                info.Size = meshMax - meshMin;
                info.Min = meshMin;
                info.Max = meshMax;
                min = Vector3.Min(min, meshMin);
                max = Vector3.Max(max, meshMax);
                hasAny = true;
            }

            // A model without meshes gets a unit box from the origin, which keeps its Height and
            // Width at 1.
            if (!hasAny || min.X == float.MaxValue)
                return new BoundingBox(Vector3.Zero, Vector3.One);
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Per-mesh data written by ComputeBounds, ApplyMeshTag and ComputeBoneAnchors, and read by
        /// DrawModel and the transform builders.
        /// </summary>
        private sealed class MeshInfo
        {
            public bool IsTagged;
            public Texture2D MeshTexture;
            /// <summary>
            /// White by default, so untagged or uncolored meshes keep the diffuse color unchanged.
            /// </summary>
            public Vector3 TintColor = Vector3.One;
            public bool IsHighlighted;
            /// <summary>
            /// Flags2.A marks an unassigned part: it is left out of part anchors and only ever
            /// reaches the default cases of the transform builders.
            /// </summary>
            public Flags2 Part = Flags2.A;
            public Vector3 Center;
            public Vector3 TopCenter;
            public Vector3 Size;
            public Vector3 Min;
            public Vector3 Max;
            /// <summary>
            /// Pivot for rig motion: the shared part anchor, the mesh's own center for Flags2.A, or
            /// the override anchor or top center for Flags2.i.
            /// </summary>
            public Vector3 Offset;
            public bool IsOpen;
        }

        /// <summary>
        /// Everything measured for one loaded model file.
        /// </summary>
        private sealed class ModelEntry
        {
            public Model Model;
            public Matrix[] BoneTransforms;
            public MeshInfo[] MeshInfos;
            public BoundingBox Bounds;
            /// <summary>
            /// Has keys only for parts with at least one tagged mesh; GetAnchor falls back when a
            /// key is missing.
            /// </summary>
            public readonly Dictionary<Flags2, Vector3> BoneAnchors = new Dictionary<Flags2, Vector3>();
            /// <summary>
            /// Applied before any scale, so all the world-matrix methods work in base-centered
            /// units.
            /// </summary>
            public Matrix Normalization;
            public float Height;
            public float Width;
            public Texture2D DefaultTexture;
            public Vector3 OverrideAnchor;
            public bool HasOverrideAnchor;
            /// <summary>
            /// Stays true unless the merged Flags2.e meshes measure less than 0.8 of their depth in
            /// height.
            /// </summary>
            public bool IsTall = true;
            /// <summary>
            /// Null until the first TryGetHeightAt for this model, then holds model-space vertices,
            /// three per triangle.
            /// </summary>
            public Vector3[] Triangles;
        }

        /// <summary>
        /// One folder of models with an optional shared texture.
        /// </summary>
        private sealed class TextureGroup
        {
            public string BasePath;
            /// <summary>
            /// Null means the group's models use the fallback texture.
            /// </summary>
            public string Suffix;
            public string[] Names;
        }

        /// <summary>Per-stage pose amounts; the default is the neutral pose.</summary>
        private struct PoseValues
        {
            /// <summary>
            /// Angles are in radians; ComputeRigTransform pairs these fields with parts in its own
            /// way, so check there which part reads which field.
            /// </summary>
            public float ShoulderPitch;
            public float ShoulderRoll;
            public float ElbowPitch;
            public float ElbowRoll;
            public float HipPitch;
            public float HipRoll;
            public float HeadPitch;
            public float HeadRoll;
            public float TailPitch;
            public float TailRoll;
            public float BodyPitch;
            public float Settle;
            /// <summary>
            /// Lift and Settle are fractions of native height in ComputeBodyOverlay; Settle also
            /// bends the legs in the rig.
            /// </summary>
            public float Lift;
            public float Spin;

            /// <summary>
            /// Blend weight between walk and pose, 0 outside a stage.
            /// </summary>
            public float Bounce;
        }

        /// <summary>Combined bounds of each part across its meshes.</summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct BoneBounds
        {
            /// <summary>
            /// ComputeBoneAnchors keeps both dictionaries with matching keys by adding each part to
            /// both at once.
            /// </summary>
            public Dictionary<Flags2, Vector3> MinByBone;
            public Dictionary<Flags2, Vector3> MaxByBone;
        }
    }
}
