/*
 * Snaps a cursor position to each given target and picks an idle or moving animation from the size
 * of that step, remembering whether the step went left so the sprite can be drawn mirrored.
 */
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

internal class CursorSmoother
{
    public Vector2 Position = new(0.0f, 0.0f);

    private readonly AnimatedSprite movingSprite;
    private readonly AnimatedSprite idleSprite;
    private AnimatedSprite currentSprite;

    private bool isMoving;
    private bool facingLeft;

    public CursorSmoother(Atlas atlas)
    {
        this.idleSprite = new(atlas.IdleSheet(), 128, 128, 8, 0.1f);
        this.movingSprite = new(atlas.MovingSheet(), 128, 128, 8, 0.1f);
        this.currentSprite = this.idleSprite;
    }

    public void Update(GameTime gameTime, Vector2 target)
    {
        Vector2 previous = Position;
        // Squared length avoids a square root; 0.5 means a step longer than about 0.71 units
        // counts as moving.
        isMoving = (target - previous).LengthSquared() > 0.5f;
        facingLeft = target.X < previous.X;
        Position = target;
        this.currentSprite = isMoving ? this.movingSprite : this.idleSprite;
        // Only the chosen sprite is updated, so the unused one does not advance meanwhile.
        this.currentSprite.Update(gameTime);
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        this.currentSprite.Draw(spriteBatch, this.Position, this.facingLeft, 200f);
    }
}
