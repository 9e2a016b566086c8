/*
 * Runs one screen recording through the AVPro Movie Capture component found in the scene. The
 * constructor sets the render resolution, the file name prefix and the output folder, then queues
 * the start of capture. The FileWritingAction callback stores the handler once writing begins.
 * Dispose stops capture. On iOS it also waits until the file is ready and then offers to share or
 * save it.
 */
using System;
using System.Collections.Generic;
using MEC;
using PlantsGame.UI;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace PlantsGame
{
  public class MovieCaptureSession : IDisposable
  {
    public enum Resolution
    {
      W1920H1080,
      W600H340,
      W960H960,
      W960H540,
      DontChange
    }
    
    private readonly CaptureBase _captureBase;
    private FileWritingHandler _fileWritingHandler;

    public MovieCaptureSession(Resolution resolution)
    {
      // Uses whichever CaptureBase instance is found first in the scene; the session needs one to
      // exist.
      _captureBase = Object.FindObjectOfType<CaptureBase>();
      switch (resolution)
      {
        case Resolution.W1920H1080:
          _captureBase.CameraRenderCustomResolution = new Vector2(1920, 1080);
          break;
        case Resolution.W600H340:
          _captureBase.CameraRenderCustomResolution = new Vector2(600, 340);
          break;
        case Resolution.W960H960:
          _captureBase.CameraRenderCustomResolution = new Vector2(960, 960);
          break;
        case Resolution.W960H540:
          _captureBase.CameraRenderCustomResolution = new Vector2(960, 540);
          break;
        case Resolution.DontChange:
          break;
        default:
          // Any value outside the enum throws before capture is configured.
          throw new ArgumentOutOfRangeException(nameof(resolution), resolution, null);
      }

      _captureBase.FileWritingAction = handler =>
      {
        Debug.Log($"Started file write {handler} {handler.Path}");
        // The stored handler gives StopAndSave the file path and readiness check.
        _fileWritingHandler = handler;
      };
      // Spaces are removed from the product name to form the prefix.
      _captureBase.FilenamePrefix = Application.productName.Replace(" ", "");
      // On iOS output goes under persistent data without a timestamp. Elsewhere it goes to the
      // absolute recording path from SavedGames.
      if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
        _captureBase.OutputFolder = CaptureBase.OutputPath.RelativeToPeristentData;
        _captureBase.AppendFilenameTimestamp = false;
      }
      else
      {
        _captureBase.OutputFolder = CaptureBase.OutputPath.Absolute;
        _captureBase.OutputFolderPath = SavedGames.GetStoragePath(SavedGames.StorageType.Recording);
      }
      _captureBase.QueueStartCapture();
    }

    public void Dispose()
    {
      StopAndSave();
    }

    private void StopAndSave()
    {
      _captureBase.StopCapture(false);
      // Stopped before writing began: there is no file to save or share.
      if (_fileWritingHandler == null) return;
      
      Debug.Log("Saving Recording at " + _fileWritingHandler.Path);
      
      if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
        // Sharing runs in a coroutine because the file may still be writing after capture stops.
        Timing.RunCoroutine(WaitUntilDoneAndShare());
      }
    }

    private IEnumerator<float> WaitUntilDoneAndShare()
    {
      // Polls IsFileReady each frame until it returns true.
      yield return Timing.WaitUntilTrue(_fileWritingHandler.IsFileReady);
      WindowPhotoMode.OfferToShareOrSaveFile(_fileWritingHandler.Path);
    }
  }
}
