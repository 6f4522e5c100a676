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
		Hidden,
		a = Idle,
		A = Spawning,
		b = Walking,
		B = Running,
		c = Attacking,
		C = Casting,
		d = Charging,
		D = Blocking,
		e = Dodging,
		E = Stunned,
		f = Frozen,
		F = Burning,
		g = Poisoned,
		G = Fleeing,
		h = Hurt,
		H = Dying,
		i = Dead,
		I = Celebrating,
		j = Hidden,
		J
	}
}
