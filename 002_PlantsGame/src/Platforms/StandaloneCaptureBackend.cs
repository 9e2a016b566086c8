/*
 * Takes screenshots and records movies through the AVPro Movie Capture `CaptureFromCamera`
 * component on the same GameObject, with player options choosing frame rate, aspect ratio and
 * supersampling. `Awake` caches that component, and `StartCapture` and `StopCapture` use it
 * without a null check, so `Awake` must have run first. `TakeScreenshot` encodes a 3840x2160
 * texture from `Main.Game` and writes it to disk. `StartCapture` reapplies every recording setting
 * before it queues the recording. Screenshots and, except on iOS, movies go under the product's
 * folder in the user's documents, built by `GetMediaStoragePath`.
 */
using System;
using System.IO;
using UnityEngine;
using RenderHeads.Media.AVProMovieCapture;
using PlantsGame.PlayerOptions;
using NativePlugin = RenderHeads.Media.AVProMovieCapture.NativePlugin;


namespace PlantsGame.Platforms
{
    public class StandaloneCaptureBackend : MonoBehaviour, IScreenCaptureBackend
    {
        /// <summary>
        /// Scales the output resolution when supersampling is on: 1920x1080 renders at 3072x1728,
        /// and 720x720 renders at 1152x1152, before being scaled back down.
        /// </summary>
        private const float SuperSampleMultiplier = 1.6f;

        private CaptureFromCamera _capture;

        public bool ShowRecordingIndicator => true;

        private void Awake()
        {
            // Expects `CaptureFromCamera` on this GameObject; if none is found, `_capture` stays
            // null and the capture methods will throw.
            _capture = GetComponent<CaptureFromCamera>();
        }

        public void TakeScreenshot(IScreenCaptureBackend.ScreenshotFormat format = IScreenCaptureBackend.ScreenshotFormat.JPEG)
        {
            var tex = Main.Game.GetScreenshotTexture(3840, 2160);
            // The date is year-month-day and the time uses dots as separators, so the filename
            // contains no colons.
            var dateString = DateTime.Now.ToString("yyyy-MM-dd");
            var timeString = DateTime.Now.ToString("HH.mm.ss");
            var filename = $"Screenshot {dateString} at {timeString}";
            byte[] bytes;
            switch (format)
            {
                case IScreenCaptureBackend.ScreenshotFormat.JPEG:
                    filename += ".jpg";
                    // JPEG quality is 90 on the 0–100 scale; PNG is lossless and takes no quality
                    // setting.
                    bytes = tex.EncodeToJPG(90);
                    break;
                case IScreenCaptureBackend.ScreenshotFormat.PNG:
                    filename += ".png";
                    bytes = tex.EncodeToPNG();
                    break;
                default:
                    // Only the JPEG and PNG formats are handled; any other enum value throws
                    // before anything is written.
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
            
            
            var path = GetMediaStoragePath("Screenshots");
            var fullPath = Path.Combine(path, filename);
            Debug.Log("Saving Screenshot at " + fullPath);

            // `CreateDirectory` also creates missing parent folders and does nothing if the folder
            // exists; `WriteAllBytes` would fail on a missing folder.
            Directory.CreateDirectory(path);
            File.WriteAllBytes(fullPath, bytes);
        }

        public void StartCapture()
        {
            // Settings are rebuilt on every start, so option changes made between recordings take
            // effect on the next one.
            ConfigureCapture();
            LogCaptureSettings();
            _capture.QueueStartCapture();
        }

        public void StopCapture()
        {
            _capture.StopCapture();
        }

        private void ConfigureCapture()
        {
            // Reactivates this object and the capture component if either was turned off, so the
            // component can run when capture is queued.
            if (!gameObject.activeSelf) gameObject.SetActive(true);

            if (!_capture.gameObject.activeSelf || !_capture.enabled)
            {
                Debug.Log("Initializing Recording Capture Component");
                _capture.gameObject.SetActive(true);
                _capture.enabled = true;
            }

            _capture.FileWritingAction = handler => { Debug.Log("Started file write " + handler.Path); };

            _capture.SetCamera(Main.MainCamera, true);

            // Spaces are stripped from the product name, so "Plants Game" becomes "PlantsGame"; 60
            // fps recordings then get "_HQ60" appended.
            _capture.FilenamePrefix = Application.productName.Replace(" ", "");

            float bitrate;
            
            // A 60 fps recording starts at 20 Mbit/s and a 30 fps recording at 10 Mbit/s, before
            // the aspect-ratio adjustment below.
            if (Option.Recording60FPS.Value)
            {
                _capture.FrameRate = 60;
                bitrate = 20 * 1000 * 1000;
                _capture.FilenamePrefix += "_HQ60";
            }
            else
            {
                _capture.FrameRate = 30;
                bitrate = 10 * 1000 * 1000;
            }
            

            Vector2 renderResolution;
            // Option value 1 selects square 720x720 and halves the bitrate, so square at 60 fps
            // gets 10 Mbit/s; any other value uses 1920x1080 at the full rate.
            switch ((Option.RecordingAspectRatio.Value))
            {
                case 1:
                    renderResolution = new Vector2(720, 720);
                    bitrate *= .5f;
                    break;
                default:
                    renderResolution = new Vector2(1920, 1080);
                    break;
            }


            var hints = _capture.GetEncoderHints();
            // The maximum is the full bitrate and the average is 80% of it; for example,
            // 20,000,000 gives an average of 16,000,000.
            hints.videoHints.maximumBitrate = (uint)Mathf.RoundToInt(bitrate);
            hints.videoHints.averageBitrate = (uint)Mathf.RoundToInt(bitrate * .8f);
            _capture.SetEncoderHints(hints);
            
            // With supersampling, the camera renders at 1.6x and the output is downscaled to the
            // target size; without it, the camera renders directly at the target size and no
            // downscale is applied.
            if (Option.RecordingSuperSample.Value)
            {
                var capturedResolution = renderResolution * SuperSampleMultiplier;
                _capture.CameraRenderResolution = CaptureBase.Resolution.Custom;
                _capture.CameraRenderCustomResolution = capturedResolution;
                _capture.ResolutionDownScale = CaptureBase.DownScale.Custom;
                _capture.ResolutionDownscaleCustom = renderResolution;
            }
            else
            {
                _capture.CameraRenderResolution = CaptureBase.Resolution.Custom;
                _capture.CameraRenderCustomResolution = renderResolution;
                _capture.ResolutionDownScale = CaptureBase.DownScale.Original;
            }

            // iOS writes into persistent data without a timestamp in the name; every other
            // platform writes to the absolute Movies folder from `GetMediaStoragePath`.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _capture.OutputFolder = CaptureBase.OutputPath.RelativeToPeristentData;
                _capture.AppendFilenameTimestamp = false;
            }
            else
            {
                _capture.OutputFolder = CaptureBase.OutputPath.Absolute;
                _capture.OutputFolderPath = GetMediaStoragePath("Movies");
            }
        }

        private void LogCaptureSettings()
        {
            // With supersampling this logs the enlarged render size, not the downscaled output
            // size.
            var res = _capture.CameraRenderCustomResolution;
            Debug.Log($"Recording movie with {_capture.SelectedVideoCodec.Name} ({_capture.SelectedVideoCodec.MediaApi})" + 
                      $" at {res.x}x{res.y}");
        }

        private static string GetMediaStoragePath(string mediaType)
        {
            // Most common places for windows is in MyDocuments/AppName
            // On mac, MyDocuments points to the home folder, so Documents is appended.
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The result is `<documents>/<productName>/<mediaType>`; on macOS an extra Documents
            // folder is inserted after the home folder.
            if (Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.OSXEditor)
                dir = Path.Combine(dir, "Documents");
            dir = Path.Combine(dir, Application.productName);
            return Path.Combine(dir, mediaType);
        }
    }
}
