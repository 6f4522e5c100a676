namespace Hud
{
	internal enum Setting
	{
		/// <summary>
		/// MasterVolume is 0. The settings are numbered in declaration order.
		/// </summary>
		MasterVolume,
		MusicVolume,
		EffectsVolume,
		Fullscreen,
		VSync,
		Resolution,
		ScreenShake,
		DamageNumbers,
		ShowFps,
		Language,
		Tutorials,
		AutoPause,
		ColorBlindMode,
		InterfaceScale,
		Brightness,
		ParticleQuality,
		KeyBindings
	}
}
