/*
 * Base for providers that deliver a panorama as a grid of image parts, prepared in two stages.
 * getPanoramaImage first awaits the subclass's getImageParts to get the part sources and grid
 * metadata. It then passes those parts to loadImageParts with the token from _getPanoramaImageCT,
 * so cancelPanoramaImageDownload can stop the loading stage. The _lastFetched fields hold the
 * time, tile size and grid size of the latest fetch and are shared with subclasses.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VelriTra.Helpers.Images;
using static VelriTra.Helpers.Images.PanoramaImageReadyStates;

namespace VelriTra.InstanceObjects.SourceAndDetailProviders
{
    public abstract class AbstractImageSourceAndDetailsProvider
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        protected int _lastFetchedTileWidth = 0;
        protected int _lastFetchedTileHeight = 0;
        protected DateTime _lastFetchedTime = DateTime.MinValue;
        protected int _lastFetchedColumnsCount = 0;
        protected int _lastFetchedRowCount = 0;
        private string _camID = "";
        /// <summary>
        /// One token source serves the provider's whole lifetime; once cancelled, its token stays
        /// cancelled for every later call.
        /// </summary>
        protected CancellationTokenSource _getPanoramaImageCT = new CancellationTokenSource();
        protected abstract Task<PanoramaImagePreparationResult> getImageParts();
        protected abstract Task<List<ImagePart>> loadImageParts(List<ImagePart> partList, CancellationToken ct);
        private void resetInfos()
        {
            _lastFetchedTileWidth = 0;
            _lastFetchedTileHeight = 0;
            _lastFetchedTime = DateTime.MinValue;
            _lastFetchedColumnsCount = 0;
            _lastFetchedRowCount = 0;
        }

        /// <summary>
        /// Any exception from getImageParts, including a cancellation there, gives Error. A
        /// cancellation while loading gives RequestCancelled. Any other loading failure, or a
        /// preparation result without a part list, falls back to SourceUrisReady. On success the
        /// preparation result is returned with its list replaced by the loaded parts.
        /// </summary>
        public async Task<PanoramaImagePreparationResult> getPanoramaImage()
        {
            PanoramaImagePreparationResult preparationResult;
            try
            {
                preparationResult = await getImageParts();
            }
            catch
            {
                return new PanoramaImagePreparationResult(State.Error);
            }
            if (preparationResult.ImageSourcesAndDetails != null)
            {
                try
                {
                    preparationResult.ImageSourcesAndDetails = await loadImageParts(preparationResult.ImageSourcesAndDetails, _getPanoramaImageCT.Token);
                    return preparationResult;
                }
                catch (OperationCanceledException oc)
                {
                    _logger.Log(LogLevel.Error, "Operation Canceled while preparing Panorama Image in getPanoramaImage(): " + oc.Message);
                    return new PanoramaImagePreparationResult(State.RequestCancelled);
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, "Error while preparing Panorama Image in getPanoramaImage(): " + e.Message + " / " + e.InnerException);
                    return new PanoramaImagePreparationResult(State.SourceUrisReady);
                }
            }
            else
            {
                return new PanoramaImagePreparationResult(State.SourceUrisReady);
            }
        }
        /// <summary>
        /// OnLoad caching reads the whole stream during EndInit, which is why the MemoryStream can
        /// be disposed right afterwards. Freeze lets the image be used from threads other than the
        /// one that created it.
        /// </summary>
        protected BitmapImage ToImage(byte[] array)
        {
            var image = new BitmapImage();
            using (var mem = new MemoryStream(array))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = mem;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
        public void cancelPanoramaImageDownload()
        {
            _getPanoramaImageCT.Cancel();
        }
    }
}
