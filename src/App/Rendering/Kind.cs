/*
 * Lists effect kinds numbered 0 (Spark) to 10 (Glints); Default and Embers reuse Spark's and
 * Ember's values.
 */
namespace App.Rendering
{
	public enum Kind
	{
		Spark,
		Smoke,
		Ember,
		Flash,
		Ring,
		Trail,
		Motes,
		Bubbles,
		Snowflakes,
		Sand,
		Glints,
		Default = Spark,
		Embers = Ember
	}
}
