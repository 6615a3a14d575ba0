namespace PROv3Libraries
{
    /// <summary>
    /// Sizes shared by the device frames.
    /// </summary>
    public static class Constants
    {
        // Firmware version field of frame 0: three bytes, major first (see ProV3DeviceClass.DevAnalyse).
        public const int SIZEOF_VER_FLD = 3;
    }
}
