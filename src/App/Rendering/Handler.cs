/*
 * Declares a callback signature that takes a 3D position, a float strength and a 3D normal, and
 * returns nothing.
 */
using Microsoft.Xna.Framework;

namespace App.Rendering
{
	public delegate void Handler(Vector3 position, float strength, Vector3 normal);
}
