/*
 * Plain data: a world location with a scale defaulting to one.
 */
using Microsoft.Xna.Framework;

namespace Effects2;

public class Marker
{
	public Vector2 Location;

	public float Scale = 1f;
}
