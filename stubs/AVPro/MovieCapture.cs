// Stand-in for AVPro Movie Capture (RenderHeads.Media.AVProMovieCapture): capture writes a small placeholder file at the configured path.
using System;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public static class NativePlugin
    {
    }

    public enum MediaApi
    {
        Unknown,
        MediaFoundation
    }

    public class Codec
    {
        public string Name { get; } = "H264 (stand-in, no encoder)";
        public MediaApi MediaApi { get; } = MediaApi.MediaFoundation;
    }

    public class VideoEncoderHints
    {
        public uint averageBitrate;
        public uint maximumBitrate;
    }

    public class EncoderHints
    {
        public VideoEncoderHints videoHints = new VideoEncoderHints();
    }

    public class FileWritingHandler
    {
        public FileWritingHandler(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>The placeholder is complete when the handler is handed out.</summary>
        public bool IsFileReady() => File.Exists(Path);
    }

    /// <summary>
    /// QueueStartCapture creates &lt;folder&gt;/&lt;FilenamePrefix&gt;[-yyyy-MM-dd_HH-mm-ss].mp4, folder = OutputFolderPath
    /// (Absolute) or persistentDataPath/OutputFolderPath (RelativeToPeristentData); StopCapture fills it with a
    /// text placeholder (of the window size unless CameraRenderResolution is Custom) and passes the file to FileWritingAction.
    /// </summary>
    public class CaptureBase : MonoBehaviour
    {
        public enum Resolution
        {
            Original,
            Custom
        }

        public enum DownScale
        {
            Original,
            Half,
            Quarter,
            Custom
        }

        public enum OutputPath
        {
            RelativeToProject,
            RelativeToPeristentData,
            Absolute
        }

        public Resolution CameraRenderResolution = Resolution.Original;
        public Vector2 CameraRenderCustomResolution = new Vector2(1920, 1080);
        public DownScale ResolutionDownScale = DownScale.Original;
        public Vector2 ResolutionDownscaleCustom = new Vector2(1920, 1080);
        public OutputPath OutputFolder = OutputPath.RelativeToProject;
        public string OutputFolderPath = "Captures";
        public string FilenamePrefix = "MovieCapture";
        public bool AppendFilenameTimestamp = true;
        public float FrameRate = 30f;
        public Action<FileWritingHandler> FileWritingAction;

        private EncoderHints _encoderHints = new EncoderHints();
        private string _capturePath;

        public Codec SelectedVideoCodec { get; } = new Codec();

        public EncoderHints GetEncoderHints() => _encoderHints;

        /// <summary>
        /// The hints are only stored and handed back by GetEncoderHints; no encoder reads them in
        /// this stub.
        /// </summary>
        public void SetEncoderHints(EncoderHints hints)
        {
            _encoderHints = hints;
        }

        public bool IsCapturing() => _capturePath != null;

        public void QueueStartCapture()
        {
            var folder = OutputFolder == OutputPath.RelativeToPeristentData
                ? Path.Combine(Application.persistentDataPath, OutputFolderPath)
                : OutputFolderPath;
            var name = FilenamePrefix + (AppendFilenameTimestamp ? DateTime.Now.ToString("-yyyy-MM-dd_HH-mm-ss") : "");
            Directory.CreateDirectory(folder);
            _capturePath = Path.Combine(folder, name + ".mp4");
            // Unlike AVPro, which queues the start for a later frame, this stub creates the file
            // at once, and empty.
            File.WriteAllBytes(_capturePath, Array.Empty<byte>());
        }

        public void StopCapture(bool skipPendingFrames = false)
        {
            if (_capturePath == null) return;
            var path = _capturePath;
            _capturePath = null;
            var render = CameraRenderResolution == Resolution.Custom ? CameraRenderCustomResolution : new Vector2(Screen.width, Screen.height);
            // Half and Quarter are ignored here and leave the full render size, while AVPro
            // divides it by 2 and by 4.
            var size = ResolutionDownScale == DownScale.Custom ? ResolutionDownscaleCustom : render;
            File.WriteAllText(path, $"movie capture placeholder: {size.x}x{size.y} at {FrameRate} fps\n");
            FileWritingAction?.Invoke(new FileWritingHandler(path));
        }
    }

    public class CaptureFromCamera : CaptureBase
    {
        private Camera _camera;

        /// <summary>
        /// In this stub, useContributingCameras is ignored and the camera is only stored.
        /// </summary>
        public void SetCamera(Camera mainCamera, bool useContributingCameras = true)
        {
            _camera = mainCamera;
        }
    }
}
