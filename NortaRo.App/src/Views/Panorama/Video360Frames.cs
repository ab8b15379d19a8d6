using System.Windows.Media.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.Views.Panorama;

/// <summary>
/// Acquires equirectangular 360 frames for the Panorama authoring preview:
/// the video's own poster first, else a 4096-wide frame grabbed from the linked
/// media file via <see cref="IThumbnailExtractor"/>.
/// </summary>
public static class Video360Frames
{
   /// <summary>
   /// Both the decoded poster and the extracted frame are capped at this width.
   /// </summary>
   public const int FrameWidth = 4096;
   public const double FrameSeconds = 1;

   /// <summary>The frame source, or <c>null</c> when none can be obtained.</summary>
   public static async Task<BitmapSource?> LoadAsync(DocumentViewModel doc, VideoObject video)
   {
      ArgumentNullException.ThrowIfNull(doc);
      ArgumentNullException.ThrowIfNull(video);

      // The poster wins over the video file; a poster that is missing, unreadable or fails to
      // decode falls through to frame extraction rather than returning null.
      if (video.PosterAssetId is { } posterId
         && doc.Project.FindAsset(posterId) is Asset poster
         && FilePath(doc, poster) is { } posterPath)
      {
         // Decoding runs off the UI thread, which is why Decode freezes the bitmap;
         // ConfigureAwait(true) resumes on the caller's context for WPF use.
         var frame = await Task.Run(() => Decode(posterPath)).ConfigureAwait(true);
         if (frame != null)
         {
            return frame;
         }
      }

      // With no linked asset, or its file absent on disk, there is nothing to extract from, so the
      // preview stays blank.
      if (video.AssetId is null || doc.Project.FindAsset(video.AssetId) is not Asset asset
         || FilePath(doc, asset) is not { } path)
      {
         return null;
      }

      var extractor = MediaServices.Current.Thumbnails;
      try
      {
         // Falls back to the start when no frame comes back at one second.
         var png = await extractor.ExtractPngAsync(path, FrameSeconds, FrameWidth).ConfigureAwait(true)
            ?? await extractor.ExtractPngAsync(path, 0, FrameWidth).ConfigureAwait(true);
         // A non-bitmap decode result is treated as no frame.
         return png is null ? null : MediaThumbnails.Decode(png) as BitmapSource;
      }
      catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException)
      {
         return null; // a missing frame only blanks the preview
      }
   }

   /// <summary>
   /// Maps an asset to its file only when that file currently exists, so callers never pass a
   /// dangling path on to decoding or extraction.
   /// </summary>
   private static string? FilePath(DocumentViewModel doc, Asset asset)
   {
      try
      {
         var path = doc.Document.Assets.GetFilePath(asset);
         return File.Exists(path) ? path : null;
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
      {
         return null;
      }
   }

   private static BitmapSource? Decode(string path)
   {
      // Frozen and capped to the 4096-wide plane texture (a larger frame only wastes
      // memory and upload time); OnLoad keeps the user's media file unlocked.
      try
      {
         var bmp = new BitmapImage();
         bmp.BeginInit();
         bmp.UriSource = new Uri(path);
         bmp.DecodePixelWidth = FrameWidth;
         bmp.CacheOption = BitmapCacheOption.OnLoad;
         bmp.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
         bmp.EndInit();
         bmp.Freeze();
         return bmp;
      }
      catch (Exception ex) when (ex is IOException or NotSupportedException
         or UnauthorizedAccessException or InvalidOperationException)
      {
         return null;
      }
   }
}
