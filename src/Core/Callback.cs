/*
 * Declares a callback signature that takes a building, an int index and an item definition, and
 * returns nothing.
 */
namespace Core
{
	public delegate void Callback(App.Rendering.Building building, int index, Items.ItemDefinition item);
}
