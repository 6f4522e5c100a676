namespace App.Rendering
{
	public enum Weight : byte
	{
		/// <summary>
		/// The underlying type is byte. Linear is 0 and is the default curve.
		/// </summary>
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		Step,
		Smooth
	}
}
