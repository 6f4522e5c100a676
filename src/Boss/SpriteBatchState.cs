/*
 * Captures the settings a SpriteBatch was last begun with by reading its non-public instance
 * fields through reflection. A caller can then end the batch, do its own drawing, and call Begin
 * again with the same arguments. Field lookup happens once, on the first TryGetState. If any field
 * is missing, has the wrong type, or a read throws, capture is disabled for the rest of the
 * process and every later call returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Reflection;

namespace Boss
{
    internal struct SpriteBatchState
    {
        public SpriteSortMode SortMode;
        public BlendState BlendState;
        public SamplerState SamplerState;
        public DepthStencilState DepthStencilState;
        public RasterizerState RasterizerState;
        public Effect CustomEffect;
        public Matrix? Transform;

        /// <summary>
        /// Initialized is set before the lookups run, so a failed lookup is never retried.
        /// </summary>
        private static bool Initialized;
        private static bool Available;
        private static FieldInfo SortModeField;
        private static FieldInfo BlendStateField;
        private static FieldInfo SamplerStateField;
        private static FieldInfo DepthStencilStateField;
        private static FieldInfo RasterizerStateField;
        private static FieldInfo EffectField;
        private static FieldInfo SpriteEffectField;
        private static FieldInfo BeginCalledField;

        private static void Initialize()
        {
            Initialized = true;
            try
            {
                Type type = typeof(SpriteBatch);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // Each field is found by the name that the matching LocalizedText call returns.
                SortModeField = type.GetField(Localization.LocalizedText.aic(), flags);
                BlendStateField = type.GetField(Localization.LocalizedText.aiD(), flags);
                SamplerStateField = type.GetField(Localization.LocalizedText.aid(), flags);
                DepthStencilStateField = type.GetField(Localization.LocalizedText.aiE(), flags);
                RasterizerStateField = type.GetField(Localization.LocalizedText.aie(), flags);
                EffectField = type.GetField(Localization.LocalizedText.aiF(), flags);
                SpriteEffectField = type.GetField(Localization.LocalizedText.aif(), flags);
                BeginCalledField = type.GetField(Localization.LocalizedText.aiG(), flags);
                // All eight fields must exist, and the sprite effect field must be a SpriteEffect,
                // because TryGetState casts it to read TransformMatrix.
                Available = SortModeField != null && BlendStateField != null && SamplerStateField != null
                    && DepthStencilStateField != null && RasterizerStateField != null && EffectField != null
                    && SpriteEffectField != null && BeginCalledField != null
                    && SpriteEffectField.FieldType == typeof(SpriteEffect);
            }
            catch
            {
                Available = false;
            }
        }

        public static bool TryGetState(SpriteBatch spriteBatch, out SpriteBatchState state)
        {
            state = default;
            if (spriteBatch == null)
                return false;

            if (!Initialized)
                Initialize();

            if (!Available)
                return false;

            try
            {
                // A batch that is not between Begin and End has no settings to restore, so false
                // is returned.
                if (!(bool)BeginCalledField.GetValue(spriteBatch))
                    return false;

                state.SortMode = (SpriteSortMode)SortModeField.GetValue(spriteBatch);
                state.BlendState = (BlendState)BlendStateField.GetValue(spriteBatch);
                state.SamplerState = (SamplerState)SamplerStateField.GetValue(spriteBatch);
                state.DepthStencilState = (DepthStencilState)DepthStencilStateField.GetValue(spriteBatch);
                state.RasterizerState = (RasterizerState)RasterizerStateField.GetValue(spriteBatch);
                state.CustomEffect = (Effect)EffectField.GetValue(spriteBatch);
                // TransformMatrix may be null, and GlowRenderer treats that as identity.
                state.Transform = ((SpriteEffect)SpriteEffectField.GetValue(spriteBatch)).TransformMatrix;
                return true;
            }
            catch
            {
                // A failing read turns capture off permanently rather than failing again on every
                // call.
                Available = false;
                return false;
            }
        }

        /// <summary>
        /// SpriteBatch.Begin throws if the batch is already begun, so this is only for a batch that
        /// has been ended.
        /// </summary>
        public void Begin(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SortMode, BlendState, SamplerState, DepthStencilState, RasterizerState, CustomEffect, Transform);
        }
    }
}
