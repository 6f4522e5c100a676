/*
 * Holds an id, a grid cell and a creep kind as one mutable record.
 */
using Microsoft.Xna.Framework;

namespace Game;

public sealed class TileEntry
{
    public int Id;
    public Point Cell;
    public CreepKind Kind;
}
