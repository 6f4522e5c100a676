/*
 * Mutable flag struct whose Reset sets IsEnabled back to false.
 */
namespace Game;

public struct Toggle
{
    public bool IsEnabled;

    public void Reset()
    {
        IsEnabled = false;
    }
}
