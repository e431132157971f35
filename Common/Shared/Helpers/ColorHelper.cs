namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// The color as one int, 0xRRGGBB.
        /// </summary>
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;
    }
}
