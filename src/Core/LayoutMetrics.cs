/*
 * Plain mutable holder for an index, one rectangle and five XNA points.
 */
using Microsoft.Xna.Framework;

namespace Core;

public sealed class LayoutMetrics {
  public int Index;
  public Rectangle Bounds;
  public Point Origin;
  public Point Offset;
  public Point Anchor;
  public Point Pivot;
  public Point Corner;
}
