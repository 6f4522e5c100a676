/*
 * Upgrades a building by adding half its Level2 (at least 1) to its experience, either for 2000 of
 * the local player's gold or for free when br is true. Before that, any buildings linked to it are
 * passed to the board. Paid upgrades also post a message, show floating text at the mouse and
 * notify an open dialog.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core; using Menus; using App.Strings;

namespace App.Rendering
{
	public partial class Building
	{
		public void Upgrade(bool br = false)
		{
			// The non-short-circuit | evaluates both sides, and br alone skips the gold check.
			if (GameSession.GetInstance().LocalPlayer.Gold >= 2000 | br)
			{
				// For example, a Level2 of 5 gives 2, and a Level2 of 1 gives 0, which is raised
				// to 1.
				int bs = Level2 / 2;
				if (bs < 1)
				{
					bs = 1;
				}
				if (!br)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 2000;
					GameSession.GetInstance().Messages.Add(StringTable.aIh() + bs);
					GameSession.GetInstance().MessageTimes.Add(0f);
					Microsoft.Xna.Framework.Input.MouseState mouseState = ScaledMouse.GetScaledState();
					Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2((float)mouseState.X, (float)mouseState.Y);
					FloatingTextManager.Show(StringTable.aII(), StringTable.aIi(), vector, Color.OrangeRed, false, false, (Texture2D)null, false, true, 1f, false, 0f);
				}
				this.DetachChildren();
				if (Kind == StringTable.EL())
				{
					SpreadStatus(StringTable.EM());
				}
				Experience(Experience() + bs);
				if (!br && GameSession.GetInstance().ActiveDialog != null)
				{
					// If no entry matches ReferencesSelf, the key is the default Point (0,0).
					Point key = System.Linq.Enumerable.FirstOrDefault<System.Collections.Generic.KeyValuePair<Point, Building>>(GameSession.GetInstance().BuildingsByCell, ReferencesSelf).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.EM(), CurrentIndex);
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(StringTable.aIJ());
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}

		public bool Shrink(float br)
		{
			if (Group != -500)
			{
				return false;
			}
			if (br <= 0f)
			{
				return false;
			}
			float num = Scale;
			// For example, Scale 0.1 shrunk by 0.2 clamps to 0.05, and a building already at 0.05
			// returns false.
			Scale = System.Math.Max(0.05f, Scale - br);
			return Scale < num;
		}

		public void DetachChildren()
		{
			foreach (Building value in GameSession.GetInstance().BuildingsByCell.Values)
			{
				if (value.Kind == StringTable.fa() && value.Link == this)
				{
					GameSession.GetInstance().Board.SwapLink(value);
				}
			}
		}

	}
}
