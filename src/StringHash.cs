/// <summary>
/// Computes a 32-bit FNV-1a hash over the string's UTF-16 chars, with the multiplication wrapping
/// on overflow; null yields 0.
/// </summary>
internal sealed class StringHash
{
    internal static uint ComputeStringHash(string? s)
    {
        uint num = 0U;
        if (s != null)
        {
            num = 2166136261U;
            for (int i = 0; i < s.Length; i++)
            {
                num = (s[i] ^ num) * 16777619U;
            }
        }
        return num;
    }
}
