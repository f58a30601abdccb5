namespace Windows.Win32.Foundation;

/// <summary>
/// Win32 BOOL is 4 bytes, so it must not be marshalled as a .NET bool. Any nonzero value means
/// true.
/// </summary>
public readonly struct BOOL
{
    private readonly int value;

    /// <summary>
    /// Gets the integral value.
    /// </summary>
    /// <remarks>
    /// Does not perform any normalization of the integral to fit in range of true/false.
    /// </remarks>
    public int Value => this.value;

    public unsafe BOOL(bool value)
    {
        // Reinterprets the one-byte bool, giving 0 or 1.
        this.value = *(sbyte*)&value;
    }

    public BOOL(int value)
    {
        this.value = value;
    }

    public static implicit operator bool(BOOL value)
    {
        return value.value != 0;
    }

    public static implicit operator BOOL(bool value) => new BOOL(value);

    public static explicit operator BOOL(int value) => new BOOL(value);
}
