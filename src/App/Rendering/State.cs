/*
 * Numbers states from Idle (0) to Hidden (18), followed by one-letter names that reuse those
 * values in the same order.
 */
namespace App.Rendering
{
	public enum State
	{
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
		A = Idle,
		a = Spawning,
		B = Walking,
		b = Running,
		C = Attacking,
		c = Casting,
		D = Charging,
		d = Blocking,
		E = Dodging,
		e = Stunned,
		F = Frozen,
		f = Burning,
		G = Poisoned,
		g = Fleeing,
		H = Hurt,
		h = Dying,
		I = Dead,
		i = Celebrating,
		J = Hidden,
		/// <summary>
		/// j has no initializer, so its value is one more than J, which equals Hidden (18). That
		/// makes j 19, a value no other state name has.
		/// </summary>
		j
	}
}
