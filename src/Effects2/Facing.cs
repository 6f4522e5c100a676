namespace Effects2;

/// <summary>
/// The hero's summon upgrades, in whole percentages (range and luck as flat points). A value
/// type, so a hero that never bought one reads all zeros.
/// </summary>
public struct Facing
{
	public int AttackBonus;

	public int DefenseBonus;

	public int HealthBonus;

	public int RangeBonus;

	public int LuckBonus;
}
