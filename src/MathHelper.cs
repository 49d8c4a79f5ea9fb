/// <summary>
/// Bounds the value to min..max: Clamp(12, 0, 10) gives 10, Clamp(-3, 0, 10) gives 0.
/// </summary>
public static class MathHelper
{
    public static int Clamp(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static long Clamp(long value, long min, long max)
    {
        return value < min ? min : (value > max ? max : value);
    }
}
