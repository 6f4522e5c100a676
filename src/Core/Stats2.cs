/*
 * Plain mutable holder for four integer stats and a base cost.
 */
namespace Core;

public sealed class Stats2
{
	public int Power;

	public int Resistance;

	public int Vitality;

	public int Defense;

	public long BaseCost;
}
