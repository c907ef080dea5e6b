/*
 * Fetches the latest best shot of one camera from a web API and builds its tiled panorama.
 * getImageParts downloads the best-shot JSON and takes the first image. It picks a size by walking
 * the panorama sizes from the preferred resolution downwards, stores the time, tile size and grid
 * in the shared _lastFetched fields, and turns the URL list into ImageParts placed row by row.
 * loadImageParts then downloads all tiles in parallel through getImagePart and decodes each into a
 * frozen BitmapImage. Failures while fetching or parsing the best-shot info yield an Error result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using VelriTra.Helpers;
using VelriTra.Helpers.Images;
using VelriTra.Helpers.Web;
using VelriTra.InstanceObjects.Interfaces;
using VelriTra.InstanceObjects.JSONDeserializerObjects;
using VelriTra.InstanceObjects.XMLDeserializerObjects;
using static VelriTra.Helpers.Images.PanoramaImageReadyStates;

namespace VelriTra.InstanceObjects.SourceAndDetailProviders
{
    class FixedImageSourceAndDetailsProvider : AbstractImageSourceAndDetailsProvider, IImageSourceAndDetailsProvider
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private PelravexImageBestShotInfos? _bsi;
        private string _camID;

        private void resetInfos()
        {
            _lastFetchedTileWidth = 0;
            _lastFetchedTileHeight = 0;
            _lastFetchedTime = DateTime.MinValue;
            _lastFetchedColumnsCount = 0;
            _lastFetchedRowCount = 0;
        }
        protected override async Task<PanoramaImagePreparationResult> getImageParts()
        {
            // Clears the shared fields so that a failed fetch does not leave metadata from an
            // earlier one.
            resetInfos();
            var parts = new List<ImagePart>();
            var sourceUri = "https://api.cam-panoramas.example/1.0/cams/" + _camID + "/images/bestshots";
            using (var wc = new PelravexWebClient())
            {
                try
                {
                    var bestShotInfo = await wc.DownloadStringTaskAsync(new Uri(sourceUri));
                    try
                    {
                        var pbsc = JsonConvert.DeserializeObject<PelravexBestShotsCollection>(JObject.Parse(bestShotInfo).ToString());
                        if (pbsc.images != null && pbsc.images.Count > 0)
                        {
                            var currentImg = pbsc.images.First();
                            if(currentImg != null && currentImg.sizes != null)
                            {
                                // Date and time arrive as separate values. The date of one is
                                // combined with the hour and minute of the other, and seconds are
                                // set to zero.
                                _lastFetchedTime = new DateTime(currentImg.date.Year, currentImg.date.Month, currentImg.date.Day,
                                currentImg.time.Hour, currentImg.time.Minute, 0);
                                // Takes PanoramaSizes up to and including the preferred resolution
                                // and reverses it, so the preferred size is tried first, then each
                                // earlier entry. Example: with sizes [A, B, C, D] and preferred C,
                                // the search order is C, B, A. If the preferred value is not in
                                // the list, IndexOf returns -1, the range is empty, and the method
                                // ends with Error.
                                var searchSizes = FixedApplicationVars.PanoramaSizes.GetRange(0, FixedApplicationVars.PanoramaSizes.IndexOf(Properties.Settings.Default.preferredResolution) + 1);
                                searchSizes.Reverse();
                                PelravexImageInfoSizes? parseData = null;
                                foreach (var searchQ in searchSizes)
                                {
                                    parseData = currentImg.sizes.Find(x => x.resolution == searchQ);
                                    if (parseData != null)
                                    {
                                        // Tile sizes arrive as strings; if one does not parse,
                                        // TryParse leaves that field at 0.
                                        int.TryParse(parseData.tileHeight, out _lastFetchedTileHeight);
                                        int.TryParse(parseData.tileWidth, out _lastFetchedTileWidth);
                                        _lastFetchedRowCount = parseData.rows;
                                        _lastFetchedColumnsCount = parseData.cols;
                                        int colCounter = 0;
                                        int rowCounter = 0;
                                        // URLs are laid out row by row: the column wraps to 0
                                        // after cols - 1 and the row then advances. Example: with
                                        // cols = 3, six URLs get (col, row) positions (0,0),
                                        // (1,0), (2,0), (0,1), (1,1), (2,1).
                                        foreach (var url in parseData.urls)
                                        {
                                            parts.Add(new ImagePart(new Uri(url), colCounter, rowCounter));
                                            if (colCounter == parseData.cols - 1)
                                            {
                                                colCounter = 0;
                                                rowCounter++;
                                            }
                                            else
                                            {
                                                colCounter++;
                                            }
                                        }
                                        return new PanoramaImagePreparationResult(parts, PanoramaImageReadyStates.State.ImageReady, _lastFetchedTime, _lastFetchedColumnsCount,
                                        _lastFetchedRowCount, _lastFetchedTileWidth, _lastFetchedTileHeight);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Catches any exception from parsing or reading the response, such as
                        // invalid JSON or missing members, and logs the raw text.
                        _logger.Log(LogLevel.Error, "Could not parse Pelravex Image info from " + sourceUri + ". JSON was: " + bestShotInfo);
                        return new PanoramaImagePreparationResult(State.Error);
                    }
                }
                catch (WebException ex)
                {
                    _logger.Log(LogLevel.Error, "Could not fetch Pelravex Image info from " + sourceUri + ". (Error: " + ex.Message + ")");
                    return new PanoramaImagePreparationResult(State.Error);
                }
            }
            // Reached when the response has no images, the first image has no sizes, or none of
            // the searched resolutions is present.
            return new PanoramaImagePreparationResult(State.Error);
        }
        public FixedImageSourceAndDetailsProvider(string camID) : base()
        {
            _camID = camID;
        }

        /// <summary>
        /// Parses the Imagetime of the last BestShot in the fixed format yyyy-MM-dd HH:mm:ss.
        /// Without best-shot infos it returns the current local time.
        /// </summary>
        public DateTime getShotDateTime()
        {
            if (_bsi != null && _bsi.BestShots.Count > 0)
            {
                return DateTime.ParseExact(_bsi.BestShots.Last().Imagetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                return DateTime.Now;
            }
        }
        protected override async Task<List<ImagePart>> loadImageParts(List<ImagePart> partList, CancellationToken ct)
        {
            // Requests all tiles at once. Task.WhenAll returns results in input order, and if any
            // tile fails the await throws, which getPanoramaImage turns into a fallback result.
            var loadedParts = await Task.WhenAll(partList.Select(part => getImagePart(part, ct)));
            return loadedParts.ToList();
        }
        /// <summary>
        /// Each call uses its own HttpClient, and the token applies to the request. An empty body
        /// ends in the final exception, and bytes that cannot be decoded throw from ToImage.
        /// </summary>
        protected async Task<ImagePart> getImagePart(ImagePart part, CancellationToken ct)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(part.Source, ct);
                var imgBytes = await response.Content.ReadAsByteArrayAsync();
                if (imgBytes != null && imgBytes.Length > 0)
                {
                    try
                    {
                        part.BitmapImage = ToImage(imgBytes);
                        return (part);
                    }
                    catch (OutOfMemoryException e)
                    {
                        _logger.Log(LogLevel.Error, "Out of memory while trying to load image: " + e.ToString());
                        throw new Exception("Webimage could not be loaded - out of memory");
                    }
                }
            }
            throw new Exception("Webimage could not be loaded");
        }
    }
}
