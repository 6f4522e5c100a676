/*
 * Mutable per-actor record whose IsEnabled, IsReady, IsLocked, Rank, Limit and Budget steer which
 * name SpawnPicker.ChooseEnemy returns. Only Origin is fixed at construction.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Menus;

internal sealed class ActorState
{
	public Point Origin { get; }

	/// <summary>
	/// Non-zero defaults are Cutoff -500, Slot -1 and IsEnabled true; every other property starts
	/// at zero, false or empty.
	/// </summary>
	public int Cutoff { get; set; } = -500;

	public bool IsEnabled { get; set; } = true;

	public int Slot { get; set; } = -1;

	public bool IsReady { get; set; }

	public bool IsLocked { get; set; }

	public int Rank { get; set; }

	public int Limit { get; set; }

	public int Budget { get; set; }

	public float Weight { get; set; }

	public float Threshold { get; set; }

	public int Delay { get; set; }

	public float Chance { get; set; }

	public int Steps { get; set; }

	public HashSet<Point> Visited { get; } = new HashSet<Point>();

	public bool IsDone { get; set; }

	public bool IsHidden { get; set; }

	public int Depth { get; set; }

	public ActorState(Point origin)
	{
		Origin = origin;
	}
}
