/*
 * Static wrapper that uploads and downloads score blobs on the visiting leaderboard and reports
 * each outcome through a caller's delegate. Only one delegate per direction is held, so a second
 * request made before the first finishes replaces the earlier caller's delegate.
 */
using System;
using UnityEngine;

public class CloudStorage
{
  public const string kVisitingLeaderboardID = "955126";  
  //=================================
  public static System.Action<bool> DownloadBlobToFileResultCallback;
  public static System.Action<bool> UploadBlobToFileResultCallback;

  //=================================
  public CloudStorage()
  {
  }

  // ===============================================================
  public static void UploadBlobFromFile(long longData, string stringData, string filePath, System.Action<bool> resultDelegate)
  {
    UploadBlobToFileResultCallback = resultDelegate;
    OpenFeint.UploadScoreBlobFromFile(longData, stringData, kVisitingLeaderboardID, filePath, UploadBlobToFileResult);
  }

  // ===============================================================
  public static void DownloadBlobToFile(string blobKey, string filePath, System.Action<bool> resultDelegate)
  {
    DownloadBlobToFileResultCallback = resultDelegate;
    OpenFeint.DownloadScoreBlobToFilePath(kVisitingLeaderboardID, blobKey, filePath, LoadBlobToFileResult);
  }

  // ===============================================================
  public static void ClearDownloadCallback()
  {
    DownloadBlobToFileResultCallback = null;
  }

	// =================================
  private static void UploadBlobToFileResult(bool success)
  {
    // The delegate is invoked and then dropped, so each result reaches its caller at most once.
    if (UploadBlobToFileResultCallback != null)
    {
      UploadBlobToFileResultCallback(success);
      UploadBlobToFileResultCallback = null;
    }
  }

	// =================================
  private static void LoadBlobToFileResult(bool success)
  {
    if (DownloadBlobToFileResultCallback != null)
    {
      DownloadBlobToFileResultCallback(success);
      DownloadBlobToFileResultCallback = null;
    }
  }
} // End class : CloudStorage
