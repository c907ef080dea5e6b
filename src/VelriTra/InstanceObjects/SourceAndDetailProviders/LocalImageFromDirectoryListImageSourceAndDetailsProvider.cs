/*
 * Presents a single local image file as a one-tile panorama through the same two-stage flow as the
 * web provider. getImageParts runs on a worker thread and reads the pixel size from the first
 * frame and the capture date from the metadata. It then reports a 1 × 1 grid whose tile is the
 * whole image. loadImageParts reads the file bytes from the part's local path and decodes them
 * into a frozen BitmapImage.
 */
using NLog;
using VelriTra.Helpers.Images;
using VelriTra.InstanceObjects.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using static VelriTra.Helpers.Images.PanoramaImageReadyStates;

namespace VelriTra.InstanceObjects.SourceAndDetailProviders
{
    class LocalImageFromDirectoryListImageSourceAndDetailsProvider : AbstractImageSourceAndDetailsProvider, IImageSourceAndDetailsProvider
    {
        string _filepath;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public LocalImageFromDirectoryListImageSourceAndDetailsProvider(string filepath)
        {
            _filepath = filepath;
        }

        protected override async Task<PanoramaImagePreparationResult> getImageParts()
        {
            // Runs on the thread pool through Task.Run, so opening the file and decoding its
            // header do not block the caller.
            return await Task.Run(() =>
            {
                var parts = new List<ImagePart>();
                // The path becomes a file URI, and getImagePart turns it back into a path through
                // LocalPath.
                parts.Add(new ImagePart(new Uri(_filepath), 0, 0));
                int height = 0;
                int width = 0;
                using (FileStream fs = File.OpenRead(_filepath))
                {
                    BitmapDecoder bitmapDecoder = BitmapDecoder.Create(fs, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
                    var imgHeight = bitmapDecoder.Frames[0].PixelHeight;
                    var imgWidth = bitmapDecoder.Frames[0].PixelWidth;
                    // Falls back to the current time as a string when there is no metadata or no
                    // DateTaken, so every case goes through the same parse below.
                    var dateTaken = (bitmapDecoder.Metadata == null || bitmapDecoder.Metadata.DateTaken == null) ? DateTime.Now.ToString() : bitmapDecoder.Metadata.DateTaken;
                    try
                    {
                        // DateTime.Parse uses the current culture. If it cannot read the text, the
                        // time is set to now and the failure is logged at Info level.
                        _lastFetchedTime = DateTime.Parse(dateTaken);
                    }
                    catch (Exception ex)
                    {
                        _lastFetchedTime = DateTime.Now;
                        _logger.Log(LogLevel.Info, "Error parsing datetime from local image: " + _filepath);
                    }
                    height = imgHeight;
                    width = imgWidth;
                }
                // A zero dimension yields SourceUrisReady without parts or grid data.
                if (height == 0 || width == 0)
                {
                    return new PanoramaImagePreparationResult(State.SourceUrisReady);
                }
                else
                {
                    _lastFetchedTileWidth = width;
                    _lastFetchedTileHeight = height;

                    // One tile covers the whole image, so the grid is 1 × 1 and the tile width and
                    // height equal the image's pixel size.
                    _lastFetchedColumnsCount = 1;
                    _lastFetchedRowCount = 1;
                    return new PanoramaImagePreparationResult(parts, PanoramaImageReadyStates.State.ImageReady, _lastFetchedTime, _lastFetchedColumnsCount,
                        _lastFetchedRowCount, _lastFetchedTileWidth, _lastFetchedTileHeight);
                }
            });

        }
        protected override async Task<List<ImagePart>> loadImageParts(List<ImagePart> partList, CancellationToken ct)
        {
            var loadedParts = await Task.WhenAll(partList.Select(part => getImagePart(part, ct)));
            return loadedParts.ToList();
        }
        /// <summary>
        /// Every failure is logged by the outer catch and ends in the generic exception at the end,
        /// so callers only ever see that message. This includes a missing file, an out-of-memory
        /// error and an empty file.
        /// </summary>
        protected async Task<ImagePart> getImagePart(ImagePart part, CancellationToken ct)
        {
            try
            {
                using (FileStream fs = File.OpenRead(part.Source.LocalPath))
                {
                    byte[] imgBytes = new byte[fs.Length];
                    await fs.ReadAsync(imgBytes, 0, (int)fs.Length);
                    if (imgBytes != null && imgBytes.Length > 0)
                    {
                        try
                        {
                            part.BitmapImage = ToImage(imgBytes);
                            part.BitmapImage.Freeze();
                            return (part);
                        }
                        catch (OutOfMemoryException e)
                        {
                            _logger.Log(LogLevel.Error, "Out of memory while trying to load image: " + e.ToString());
                            throw new Exception("Local image could not be loaded - out of memory");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, "Error loading image part for local image in LocalImageFromDirectoryListImageSource provider: " + ex.Message);
            }
            throw new Exception("Local image could not be loaded");
        }
    }
}
