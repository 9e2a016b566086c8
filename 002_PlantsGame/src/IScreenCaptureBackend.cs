namespace PlantsGame
{
    /// <summary>
    /// The platform's way of saving screenshots and recording video (Main.CaptureBackend).
    /// </summary>
    public interface IScreenCaptureBackend
    {
        enum ScreenshotFormat
        {
            JPEG,
            PNG
        }

        /// <summary>
        /// Whether photo mode shows its own recording indicator while capturing.
        /// </summary>
        bool ShowRecordingIndicator { get; }

        void TakeScreenshot(ScreenshotFormat format = ScreenshotFormat.JPEG);
        void StartCapture();
        void StopCapture();
    }
}
