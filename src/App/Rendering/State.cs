namespace App.Rendering
{
	public enum State
	{
		/// <summary>
		/// Idle is 0 and is the default state.
		/// </summary>
		Idle,
		Spawning,
		Walking,
		Running,
		Attacking,
		Casting,
		Charging,
		Blocking,
		Dodging,
		Stunned,
		Frozen,
		Burning,
		Poisoned,
		Fleeing,
		Hurt,
		Dying,
		Dead,
		Celebrating,
		Hidden
	}
}
