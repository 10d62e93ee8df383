/*
 * Callback taking a pocket number and a toTarget flag, returning nothing.
 */
namespace TordaNia
{
    public delegate void voidIntBoolDelegate(int pocket, bool toTarget);
}
