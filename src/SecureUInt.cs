/// <summary>A uint kept masked in memory, so that it isn't found by scanning for its value.</summary>
public struct SecureUInt
{
    private static readonly uint s_mask = (uint)new System.Random().Next();
    private uint m_masked;

    private SecureUInt(uint value)
    {
        m_masked = value ^ s_mask;
    }

    public static implicit operator SecureUInt(uint value)
    {
        return new SecureUInt(value);
    }

    public static implicit operator uint(SecureUInt value)
    {
        return value.m_masked ^ s_mask;
    }

    public static SecureUInt operator ++(SecureUInt value)
    {
        return (uint)value + 1;
    }

    public static SecureUInt operator --(SecureUInt value)
    {
        return (uint)value - 1;
    }

    public override string ToString()
    {
        return ((uint)this).ToString();
    }
}
