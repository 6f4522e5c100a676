// The effect catalogue a PlayEffect trigger action points at: every public
// Spawn* instance method on ParticleSystem whose first parameter is a world
// position. Enumerating them live means a new effect in game code shows up as
// another selectable name without extra editor rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// Catalogue of ParticleSystem Spawn* effects that take a world position first, built once by
    /// reflection and filled lazily.
    /// </summary>
    internal static class TriggerEffects
    {
        private static string[] _names;
        private static Dictionary<string, MethodInfo> _methods;

        /// <summary>The selectable trigger-effect names (sorted), e.g. "SpawnExplosion".</summary>
        public static string[] Names { get { EnsureCatalog(); return _names; } }

        private static void EnsureCatalog()
        {
            // The names array is set last, so a non-null array means the method map is already
            // built.
            if (_names != null) return;
            // Lookup ignores case, so a stored effect name still matches with different casing.
            _methods = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var m in typeof(ParticleSystem).GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!m.Name.StartsWith("Spawn", StringComparison.Ordinal)) continue;
                var ps = m.GetParameters();
                if (ps.Length == 0 || ps[0].ParameterType != typeof(Vector2)) continue;
                // For overloads only the first method of a name is kept, so each name appears once
                // and maps to one method.
                if (!_methods.ContainsKey(m.Name)) _methods[m.Name] = m;
            }
            _names = _methods.Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>Fires the named ParticleSystem effect at a world point, with default parameters.</summary>
        public static void Play(string name, Vector2 world)
        {
            EnsureCatalog();
            var ps = GameSession.GetInstance().GetParticleSystem();
            // An unknown or empty name, or a missing particle system, plays nothing.
            if (ps == null || string.IsNullOrEmpty(name) || !_methods.TryGetValue(name, out var m)) return;
            var ps2 = m.GetParameters();
            var args = new object[ps2.Length];
            args[0] = world;
            for (int i = 1; i < ps2.Length; i++)
            {
                var p = ps2[i];
                // Declared defaults win; the values below only fill required parameters, chosen by
                // type and for floats by parameter name.
                if (p.HasDefaultValue) { args[i] = p.DefaultValue; continue; }
                var t = p.ParameterType;
                string pn = p.Name ?? "";
                if (t == typeof(int)) args[i] = 20;
                else if (t == typeof(float))
                    args[i] = pn.IndexOf("radius", StringComparison.OrdinalIgnoreCase) >= 0 ||
                              pn.IndexOf("range", StringComparison.OrdinalIgnoreCase) >= 0 ||
                              pn.IndexOf("size", StringComparison.OrdinalIgnoreCase) >= 0 ? 400f : 1f;
                else if (t == typeof(long)) args[i] = 10L;
                else if (t == typeof(Color)) args[i] = new Color(255, 170, 60);
                else if (t == typeof(Vector2)) args[i] = world;
                else if (t == typeof(bool)) args[i] = false;
                else if (t == typeof(string)) args[i] = "fx";
                else args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            // Effect exceptions are swallowed so a bad effect or guessed argument cannot stop the
            // game loop.
            try { m.Invoke(ps, args); }
            catch (Exception) { } // a trigger must never crash the sim
        }
    }
}
