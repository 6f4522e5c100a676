namespace EvvaBex.Settings
{
	/// <summary>
	/// What a bindable input triggers: a dash, an ability, or an item ability.
	/// </summary>
	public enum HeroBindKind { Dash, Ability, ItemAbility }
}
