namespace BrivoRo.Animo.Unity
{
    public static class InputUtility
    {
        /// <summary>Pixel density assumed for the screen (the desktop reference), as no display reports one here.</summary>
        public const float ScreenDpi = 96f;

        public static float PixelsToInches(float pixels) => pixels / ScreenDpi;
    }
}
