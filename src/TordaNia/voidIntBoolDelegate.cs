namespace TordaNia
{
    public delegate void voidIntBoolDelegate(int p, bool a);
}
