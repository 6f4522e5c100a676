/*
 * Plays sound effects and music through one static service. Each play call takes an idle
 * SoundEffectInstance from a per-effect stack, or creates one, and wraps it in a recycled
 * ActiveSound record in activeSounds. UpdateActiveSounds must run regularly. It returns finished
 * instances to the stacks and fades sounds started by PlaySound. If it does not run, stopped
 * sounds keep counting toward the 256 limit and new sounds are dropped. Music volume is the
 * product of the master level, the music level and the per-song level.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace Effects2;

// Central sound and music service. Sound effects compute pan and distance attenuation in code and reuse pooled instances.
internal static class AudioManager
{
    /// <summary>
    /// Once activeSounds holds 256 entries, every play method returns without playing.
    /// </summary>
    private const int MaxActiveSounds = 256;
    /// <summary>
    /// Release keeps at most 16 idle instances per effect and disposes any extras.
    /// </summary>
    private const int MaxPooledInstances = 16;

    /// <summary>
    /// Links a playing instance to its effect. Only sounds started by PlaySound also use the fade
    /// fields. Records are recycled through soundPool.
    /// </summary>
    private sealed class ActiveSound
    {
        public SoundEffect Effect;
        public SoundEffectInstance instance;
        public bool isFading;
        public float fadeElapsed;
        public float duration;
        public float baseVolume;
    }

    /// <summary>
    /// Master level, applied to both sound effects and music.
    /// </summary>
    private static float sfxVolume = 0.1f;
    private static float musicVolume = 0.5f;
    /// <summary>
    /// Applies to effects only. With the defaults and PlaySound's scale of 2, a sound plays at 0.1
    /// * 0.05 * 2 = 0.01.
    /// </summary>
    private static float soundEffectGain = 0.05f;
    private static float songVolume = 1.0f;

    private static readonly List<ActiveSound> activeSounds = new();
    /// <summary>
    /// Idle instances are keyed by the SoundEffect that created them, because an instance only
    /// plays its own effect.
    /// </summary>
    private static readonly Dictionary<SoundEffect, Stack<SoundEffectInstance>> instancePool = new();
    private static readonly Stack<ActiveSound> soundPool = new();

    private static void ApplyMusicVolume()
    {
        // With the defaults this is 0.1 * 0.5 * 1 = 0.05. Every music-related setter calls this
        // method so that a change reaches MediaPlayer at once.
        MediaPlayer.Volume = sfxVolume * musicVolume * songVolume;
    }

    public static float GetSfxVolume()
    {
        return sfxVolume;
    }

    public static void SetSfxVolume(float value)
    {
        sfxVolume = MathHelper.Clamp(value, 0f, 1f);
        ApplyMusicVolume();
    }

    public static float GetMusicVolume()
    {
        return musicVolume;
    }

    public static void SetMusicVolume(float value)
    {
        musicVolume = MathHelper.Clamp(value, 0f, 1f);
        ApplyMusicVolume();
    }

    public static float GetSoundEffectGain()
    {
        return soundEffectGain;
    }

    public static void SetSoundEffectGain(float value)
    {
        // This setter does not call ApplyMusicVolume and does not touch instances already playing.
        // The new gain affects only sounds started afterwards.
        soundEffectGain = MathHelper.Clamp(value, 0f, 1f);
    }

    private static SoundEffectInstance RentInstance(SoundEffect effect)
    {
        // An idle instance of the same effect is reused when available; otherwise a new one is
        // created.
        if (instancePool.TryGetValue(effect, out var pooled) && pooled.Count > 0)
        {
            return pooled.Pop();
        }
        return effect.CreateInstance();
    }

    private static ActiveSound RentActiveSound(SoundEffect effect, SoundEffectInstance instance)
    {
        // Every field is reset because a recycled record still holds the previous sound's fade
        // state.
        ActiveSound sound = ((soundPool.Count <= 0) ? new ActiveSound() : soundPool.Pop());
        sound.Effect = effect;
        sound.instance = instance;
        sound.isFading = false;
        sound.fadeElapsed = 0f;
        sound.duration = 0f;
        sound.baseVolume = 0f;
        return sound;
    }

    private static void Release(ActiveSound sound)
    {
        // The instance is stopped before pooling, so the next Play starts it from the beginning.
        sound.instance.Stop();
        if (!instancePool.TryGetValue(sound.Effect, out var pooled))
        {
            instancePool[sound.Effect] = (pooled = new Stack<SoundEffectInstance>());
        }
        if (pooled.Count < 16)
        {
            pooled.Push(sound.instance);
        }
        else
        {
            sound.instance.Dispose();
        }
        // These references are cleared so the idle record does not keep the effect or the instance
        // reachable.
        sound.Effect = null;
        sound.instance = null;
        soundPool.Push(sound);
    }

    public static void UpdateActiveSounds()
    {
        // The loop runs backwards so that RemoveAt does not shift entries that have not been
        // visited yet.
        for (int index = activeSounds.Count - 1; index >= 0; index--)
        {
            ActiveSound sound = activeSounds[index];
            // Any state other than Playing, paused included, ends tracking and sends the instance
            // back to the pool.
            if (sound.instance.State != SoundState.Playing)
            {
                Release(sound);
                activeSounds.RemoveAt(index);
            }
            else
            {
                // Only sounds flagged by PlaySound fade. A zero duration is skipped, which also
                // keeps the division below from dividing by zero.
                if (!sound.isFading || !(sound.duration > 0f))
                {
                    continue;
                }
                // Time advances by GameSession.DefaultScale per call rather than by measured time,
                // so the fade speed depends on how often this runs.
                sound.fadeElapsed += GameSession.DefaultScale;
                // The fade starts at 60% of the clip and lowers the volume linearly to 20% of the
                // base by the end. For a 1 s clip at 0.8 s, amount is 0.5 and the volume is 0.6 *
                // base.
                float fadeStart = sound.duration * 0.6f;
                if (sound.fadeElapsed > fadeStart)
                {
                    float amount = MathHelper.Clamp((sound.fadeElapsed - fadeStart) / (sound.duration - fadeStart), 0f, 1f);
                    sound.instance.Volume = MathHelper.Clamp(sound.baseVolume * MathHelper.Lerp(1f, 0.2f, amount), 0f, 1f);
                }
            }
        }
    }

    public static void PlaySound(SoundEffect effect, float volumeScale = 2f)
    {
        if (effect == null || activeSounds.Count >= 256)
        {
            return;
        }
        // An exception while renting or playing is swallowed, so the sound is silently skipped.
        try
        {
            float volume = MathHelper.Clamp(sfxVolume * soundEffectGain * volumeScale, 0f, 1f);
            SoundEffectInstance instance = RentInstance(effect);
            instance.Volume = volume;
            instance.Pan = 0f;
            instance.Play();
            ActiveSound sound = RentActiveSound(effect, instance);
            sound.isFading = true;
            sound.baseVolume = volume;
            // The clip length in seconds sets where UpdateActiveSounds starts and ends the fade.
            sound.duration = (float)effect.Duration.TotalSeconds;
            activeSounds.Add(sound);
        }
        catch (Exception)
        {
        }
    }

    public static void PlaySoundAt(SoundEffect effect, float volumeScale = 1f, Vector2? sourcePosition = null, Vector2? listenerPosition = null, float maxDistance = 5000f)
    {
        if (effect == null || activeSounds.Count >= 256)
        {
            return;
        }
        // At 30 playing copies of the same effect, the new request is dropped.
        int playingCount = 0;
        foreach (ActiveSound sound in activeSounds)
        {
            if (sound.Effect == effect && sound.instance.State == SoundState.Playing)
            {
                playingCount++;
            }
        }
        if (playingCount >= 30)
        {
            return;
        }
        try
        {
            float volume = sfxVolume * soundEffectGain * volumeScale;
            float pan = 0f;
            if (sourcePosition.HasValue && listenerPosition.HasValue)
            {
                Vector2 source = sourcePosition.Value;
                // In isometric mode the source is converted to screen space to match the listener,
                // so listenerPosition is compared in screen coordinates.
                if (IsoGrid.IsometricEnabled)
                {
                    source = IsoGrid.WorldToScreen(source.X, source.Y);
                }
                float distance = Vector2.Distance(source, listenerPosition.Value);
                // Falloff is linear: 2500 away with a maxDistance of 5000 halves the volume.
                // Beyond maxDistance the sound still plays and is tracked, but at zero volume.
                volume *= MathHelper.Clamp(1f - distance / maxDistance, 0f, 1f);
                float viewportWidth = GameSession.GetInstance().GraphicsDevice.Viewport.Width;
                // Pan is the horizontal offset divided by half the viewport width; e.g. a 1280
                // wide viewport and an offset of 320 give 0.5. A source at the screen edge or
                // beyond pans fully.
                pan = MathHelper.Clamp((source.X - listenerPosition.Value.X) / (viewportWidth / 2f), -1f, 1f);
            }
            SoundEffectInstance instance = RentInstance(effect);
            instance.Volume = MathHelper.Clamp(volume, 0f, 1f);
            instance.Pan = pan;
            instance.Play();
            // The record is not flagged for fading, so the volume stays fixed until the sound
            // ends.
            activeSounds.Add(RentActiveSound(effect, instance));
        }
        catch (Exception)
        {
        }
    }

    public static void PlaySoundPanned(SoundEffect effect, Vector2 sourcePosition, Vector2 listenerPosition, float hearingRange = 1000f)
    {
        if (effect == null || activeSounds.Count >= 256)
        {
            return;
        }
        int playingCount = 0;
        foreach (ActiveSound sound in activeSounds)
        {
            if (sound.Effect == effect && sound.instance.State == SoundState.Playing)
            {
                playingCount++;
            }
        }
        // This limit is stricter than PlaySoundAt's: at most three playing copies of the effect.
        if (playingCount >= 3)
        {
            return;
        }
        try
        {
            SoundEffectInstance instance = RentInstance(effect);
            Vector2 source = sourcePosition;
            if (IsoGrid.IsometricEnabled)
            {
                source = IsoGrid.WorldToScreen(source.X, source.Y);
            }
            float distance = Vector2.Distance(source, listenerPosition);
            // With the default range of 1000, a distance of 250 gives 0.75. The volume has no
            // volumeScale factor.
            float attenuation = MathHelper.Clamp(1f - distance / hearingRange, 0f, 1f);
            float offsetX = source.X - listenerPosition.X;
            float viewportWidth = GameSession.GetInstance().GraphicsDevice.Viewport.Width;
            float pan = MathHelper.Clamp(offsetX / (viewportWidth / 2f), -1f, 1f);
            // Each factor is already within 0 to 1, so the product needs no clamp.
            instance.Volume = attenuation * soundEffectGain * sfxVolume;
            instance.Pan = pan;
            instance.Play();
            activeSounds.Add(RentActiveSound(effect, instance));
        }
        catch (Exception)
        {
        }
    }

    public static void PlaySong(Song song, bool isRepeating = true, float volume = 1f)
    {
        // A null song changes neither the volume nor the repeat flag.
        if (!(song == null))
        {
            // songVolume is stored before ApplyMusicVolume so the new song starts at the combined
            // level.
            songVolume = MathHelper.Clamp(volume, 0f, 1f);
            MediaPlayer.IsRepeating = isRepeating;
            ApplyMusicVolume();
            MediaPlayer.Play(song);
        }
    }

    public static void StopSong()
    {
        MediaPlayer.Stop();
    }
}
