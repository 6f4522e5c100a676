/*
 * Holds a position offset and a scale factor that defaults to 1.
 */
using Microsoft.Xna.Framework;

namespace Game;

public class Anchor
{
    public Vector2 Offset;
    public float Scale = 1f;
}
