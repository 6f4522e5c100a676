/*
 * Holds the state of one animated value in public fields; the short-named properties at the end
 * are get-only and return those fields.
 */
namespace App.Rendering
{
	public struct Sample
	{
		public bool Active;

		public float Time;

		public float Value;

		public float Min;

		public float Max;

		public float Speed;

		public float Phase;

		/// <summary>
		/// A default Sample has Mode set to Linear, because Linear is Weight's zero value.
		/// </summary>
		public Weight Mode;
		public bool Animated;
		public float Intensity;
		public float Action;
		public float Glow;
		public float Lift;
		/// <summary>
		/// Each of these returns the field it names and cannot write to it: for example, b returns
		/// Time and mxp returns Phase.
		/// </summary>
		public bool A => Animated;
		public float a => Intensity;
		public float mxp => Phase;
		public float B => Action;
		public float b => Time;
		public float C => Glow;
		public float c => Lift;
	}
}
