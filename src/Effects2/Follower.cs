/*
 * Follower jumps straight to the target given to each Update and switches between a walk and an
 * idle animation depending on whether it moved that frame. Draw renders the chosen animation and
 * flips it when the last target lay to the left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2 {
  internal class Follower {
    public Vector2 Position;
    private global::Core.FrameAnimation walkAnimation;
    private global::Core.FrameAnimation idleAnimation;
    private global::Core.FrameAnimation currentAnimation;
    private bool isMoving;
    private bool facingLeft;
    public Follower(global::Core.ArtCatalog art) {
      this.idleAnimation = new global::Core.FrameAnimation(art.GetTexture19(), 128, 128, 8, 0.1f);
      walkAnimation = new global::Core.FrameAnimation(art.GetTexture242(), 128, 128, 8, 0.1f);
      this.currentAnimation = this.idleAnimation;
    }
    public void Update(GameTime gameTime, Vector2 target) {
      // The check compares squared distance with 0.5, so a jump longer than about 0.707 units
      // counts as walking.
      isMoving = (target - Position).LengthSquared() > 0.5f;
      facingLeft = target.X < Position.X;
      Position = target;
      this.currentAnimation = isMoving ? walkAnimation : this.idleAnimation;
      this.currentAnimation.Update(gameTime);
    }
    public void Draw(SpriteBatch spriteBatch) {
      this.currentAnimation.Draw(spriteBatch, Position, facingLeft, 200f, null, 1f);
    }
  }
}
