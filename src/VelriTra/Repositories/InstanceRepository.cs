/*
 * The instances the panorama window steps through. Mode 2 of the instanceRepositoryMode setting
 * takes every picture in the folders of localImageDirectories; any other mode downloads the cams
 * list from instanceListUrl. A failed or empty load leaves no instances, so hasImages is false.
 * The position starts before the first instance, and every move wraps around both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using VelriTra.Helpers.Web;
using VelriTra.InstanceObjects.JSonConverters;
using VelriTra.InstanceObjects.SourceAndDetailProviders;
using VelriTra.LocationObjects;

namespace VelriTra.Repositories
{
    public class InstanceRepository
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };
        private List<PelravexInstance> _instances = new List<PelravexInstance>();
        private int _currentIndex = -1;

        /// <summary>
        /// Null until the first move.
        /// </summary>
        public PelravexInstance CurrentInstance
        {
            get { return _currentIndex < 0 ? null : _instances[_currentIndex]; }
        }

        public void initializeInstanceRepository()
        {
            try
            {
                if (Properties.Settings.Default.instanceRepositoryMode == 2)
                    loadLocalImages();
                else
                    loadCamsList();
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Error, "Could not load the instances: " + e.Message);
                _instances.Clear();
            }
        }

        private void loadLocalImages()
        {
            var directories = Properties.Settings.Default.localImageDirectories.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var files = directories.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d).OrderBy(f => f))
                .Where(f => _imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
            foreach (var file in files)
            {
                _instances.Add(new PelravexInstance()
                {
                    ID = _instances.Count + 1,
                    Name = Path.GetFileNameWithoutExtension(file),
                    ImageSourceAndDetailsProvider = new LocalImageFromDirectoryListImageSourceAndDetailsProvider(Path.GetFullPath(file))
                });
            }
        }

        private void loadCamsList()
        {
            using (var wc = new PelravexWebClient())
            {
                var result = JSonToPelravexInstanceListConverter.parseInstanceJSonString(wc.DownloadString(Properties.Settings.Default.instanceListUrl));
                if (result.ConverterResult != JSonToPelravexInstanceListConverterResult.ConverterResultType.success)
                {
                    _logger.Log(LogLevel.Error, "Could not read the cams list: " + result.ConverterResult);
                    return;
                }
                foreach (var instance in result.ConverterResultList)
                {
                    instance.ImageSourceAndDetailsProvider = new FixedImageSourceAndDetailsProvider(instance.CamId);
                    _instances.Add(instance);
                }
            }
        }

        public bool hasImages()
        {
            return _instances.Count > 0;
        }

        /// <summary>
        /// Moves n instances on, or back for a negative n.
        /// </summary>
        public void moveNext(int n)
        {
            _currentIndex = indexFromCurrent(n);
        }

        /// <summary>
        /// The instance n steps from the current one, without moving.
        /// </summary>
        public PelravexInstance getNext(int n)
        {
            return _instances[indexFromCurrent(n)];
        }

        private int indexFromCurrent(int n)
        {
            return ((_currentIndex + n) % _instances.Count + _instances.Count) % _instances.Count;
        }
    }
}
