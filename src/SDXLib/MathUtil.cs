namespace SDXLib
{
    /// <summary>
    /// Angle constants in radians, as floats.
    /// </summary>
    public static class MathUtil
    {
        public const float PI = (float)System.Math.PI;
        public const float TwoPI = (float)(System.Math.PI * 2.0);
        public const float PIOverTwo = (float)(System.Math.PI / 2.0);
    }
}
