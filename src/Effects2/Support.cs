/*
 * Holds one enabled flag that Reset turns back off.
 */
namespace Effects2
{
    public struct Support
    {
        public bool Enabled;

        public void Reset()
        {
            this.Enabled = false;
        }
    }
}
