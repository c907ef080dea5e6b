/*
 * Drives the screensaver window: it steps through panorama instances held by an
 * InstanceRepository, shows a loading screen while each one's image parts are fetched, then lays
 * the parts out on a canvas and scrolls them on every WPF render frame. A chain of one-shot
 * System.Timers timers moves control along: animateNextImage starts a short preload timer and the
 * loading-screen timer, and the latter either shows the cached result and prefetches the following
 * instance, or retries. When the show time ends, the switch timers move on only if that prefetch
 * is ready; otherwise they extend the view or skip ahead. _cachedEntry is the shared hand-off
 * between fetching and display, and timer handlers reach the canvas through the Dispatcher.
 */
using NLog;
using VelriTra.Helpers.Images;
using VelriTra.Helpers.Messages;
using VelriTra.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelriTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public int SaverPosX
        {
            get => _saverPosX;
            private set
            {
                _saverPosX = value;
                OnPropertyChanged(nameof(SaverPosX));
            }
        }
        /// <summary>
        /// Leaves 100 pixels on each side of the loading logo on the primary screen; on a
        /// 1920-pixel-wide primary screen the logo is capped at 1720. It is computed on each read
        /// and raises no change notification.
        /// </summary>
        public int LogoMaxWidth
        {
            get => (int)SystemParameters.PrimaryScreenWidth - 200;
        }
        public string LocationText
        {
            get => _locationText;
            set
            {
                _locationText = value;
                OnPropertyChanged(nameof(LocationText));
            }
        }
        public string LoadingScreenInfoText
        {
            get => _loadingScreenInfoText;
            set
            {
                _loadingScreenInfoText = value;
                OnPropertyChanged(nameof(LoadingScreenInfoText));
            }
        }
        /// <summary>
        /// Exactly one of the two loading layouts can be visible at a time: an odd monitor count
        /// uses the single centred panel, and an even count uses the two-column grid, which centres
        /// the logo in the left half of the window instead of the middle.
        /// </summary>
        public Visibility LogoVisibleOdd
        {
            get => (_logoVisible == Visibility.Visible && _isScreenCountOdd) ? Visibility.Visible : Visibility.Hidden;
        }
        public Visibility LogoVisibleEven
        {
            get => (_logoVisible == Visibility.Visible && !_isScreenCountOdd) ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// The setter notifies only the two derived properties, because the XAML binds to
        /// LogoVisibleOdd and LogoVisibleEven rather than to this one.
        /// </summary>
        public Visibility LogoVisible
        {
            get => _logoVisible;
            set
            {
                _logoVisible = value;
                OnPropertyChanged(nameof(LogoVisibleOdd));
                OnPropertyChanged(nameof(LogoVisibleEven));
            }
        }
        public Visibility LocationInfoVisible
        {
            get => _locationInfoVisible;
            set
            {
                _locationInfoVisible = value;
                OnPropertyChanged(nameof(LocationInfoVisible));
            }
        }
        public Visibility CanvasVisible
        {
            get => _canvasVisible;
            set
            {
                _canvasVisible = value;
                OnPropertyChanged(nameof(CanvasVisible));
            }
        }
        public Visibility KeyInfoVisible
        {
            get => _keyInfoVisible;
            set
            {
                _keyInfoVisible = value;
                OnPropertyChanged(nameof(KeyInfoVisible));
            }
        }
        /// <summary>
        /// Read from the debug_mode setting when the binding is resolved; no change notification is
        /// raised for it, so the debug labels keep the visibility they had at startup.
        /// </summary>
        public Visibility DebugInfoVisible
        {
            get => Properties.Settings.Default.debug_mode ? Visibility.Visible : Visibility.Hidden;
        }
        public double ScrollTo
        {
            get => (double)GetValue(ScrollToProperty);
            private set => SetValue(ScrollToProperty, value);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public int RotationSpeed { get => _rotationSpeed; set => _rotationSpeed = value; }

        public TimeSpan AnimationDuration
        {
            get => _animationDuration;
            set
            {
                _animationDuration = value;
                OnPropertyChanged(nameof(AnimationDuration));
            }
        }
        public int FrameRateFactor { get => _framerateFactor; set => _framerateFactor = value; }

        /// <summary>
        /// Falls back to DateTime.MinValue while nothing is displayed. The value is computed, so
        /// showCachedPanoramaImage raises its change notification by hand each time the displayed
        /// entry is replaced.
        /// </summary>
        public DateTime ScreenSaverImageDateTime
        {
            get
            {
                return (_displayedEntry != null && _displayedEntry.PreparationResult != null) ?
                    _displayedEntry.PreparationResult.ShotDateTime : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns null until the repository exists and has a current instance; like the date, it
        /// is computed and refreshed by an explicit notification when a new panorama is shown.
        /// </summary>
        public Uri CustomerLogo
        {
            get
            {
                if (_instanceRepository != null && _instanceRepository.CurrentInstance != null)
                {
                    return _instanceRepository.CurrentInstance.Logo;
                }
                else
                {
                    return null;
                }
            }
        }
        public BitmapImage LoadingImage
        {
            get => _loadingImage;
        }

        /// <summary>
        /// Exposes the shared MessageCenter list, so the ItemsControl follows every Add and Clear
        /// made elsewhere without a notification from this class.
        /// </summary>
        public BindingList<string> Messages
        {
            get => MessageCenter.Messages;
        }

        private string _locationText = Properties.Resources.initialising;
        private string _loadingScreenInfoText = "";
        private Visibility _locationInfoVisible = Visibility.Hidden;
        private Visibility _canvasVisible = Visibility.Hidden;
        private Visibility _keyInfoVisible = Visibility.Hidden;
        int _saverPosX = 0;
        public DependencyProperty ScrollToProperty = DependencyProperty.Register("ScrollTo", typeof(double), typeof(Window));

        private int _loadingScreenDuration = 3; //seconds - how long to show loading screen
        private int _keyInfoTimerDuration = 8; //seconds - how long to show cursor
        private int _waitBeforeImagePreloadDuration = 1; //seconds - prevents repository from getting hammered in favor of caching
        private int _autoChangeImageDelayedDuration = 30; //seconds - time between retries when loading a panorama takes longer than _autoChangeImageTimer
        /// <summary>
        /// Pixels moved per drawn frame; the key handlers keep it between 1 and 5, and it is
        /// restored from and saved to settings.
        /// </summary>
        private int _rotationSpeed = 1;
        private TimeSpan _animationDuration = new TimeSpan(0, 10, 0);
        private int _framerateFactor = 2; //1 to 4, nth element to scroll - 2: show every other scroll, 3 - show every third scroll, 4 - show forth scroll
        private BitmapImage _loadingImage = new BitmapImage(new Uri(@"pack://application:,,,/VelriTra;component/Resources/pelravexLogo_lt.png"));
        private Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Offset from the current instance of the panorama the switch timers are waiting for; 1
        /// means the next one. It grows by one each time a slow instance is skipped and is reset to
        /// 1 by animateNextImage.
        /// </summary>
        private int _switchTarget = 1;
        /// <summary>
        /// Number of extra loading-screen periods granted before giving up on the current instance
        /// and moving on by one.
        /// </summary>
        private int _maxRetries = 4;
        /// <summary>
        /// Time of the last accepted arrow key, used to ignore repeats closer together than 250 ms.
        /// </summary>
        private DateTime _lastHandledKeyPress = DateTime.MinValue;

        private Visibility _logoVisible;
        /// <summary>
        /// Fixed at construction; monitors plugged in or removed later do not change the loading
        /// layout.
        /// </summary>
        private bool _isScreenCountOdd;
        private InstanceRepository _instanceRepository;
        private System.Timers.Timer _keyInfoTimer;
        private System.Timers.Timer _autoChangeImageTimer;
        private System.Timers.Timer _autoChangeImageDelayedTimer;
        private System.Timers.Timer _loadingScreenTimer;
        private System.Timers.Timer _loadingScreenElapseBeforeLoadingImageTimer;
        /// <summary>
        /// The entry whose image parts are on the canvas; drawing, the date display and panorama
        /// type checks all read from it.
        /// </summary>
        private InstanceRepositoryEntry _displayedEntry;
        /// <summary>
        /// Prefetched entry for the instance expected next. It is set to null right after being
        /// shown and rebuilt by the next handler that needs it, and its PreparationResult stays at
        /// the Uninitialized placeholder while a fetch is still in flight.
        /// </summary>
        private InstanceRepositoryEntry _cachedEntry;
        /// <summary>
        /// Horizontal scroll offset in pixels, added to every tile's column position; it is wrapped
        /// back to 0 once it passes the panorama width in the current direction.
        /// </summary>
        private int _moved;
        /// <summary>
        /// Set when the panorama is too narrow to scroll and is centred instead; drawPanoramaImage
        /// then skips all movement.
        /// </summary>
        private bool _panoramaIsStatic;
        private bool _panoramaIsBouncing;
        /// <summary>
        /// True moves tiles to the right (positive _moved), false to the left. The bounce logic
        /// flips it at the panorama edges, and preparePanoramaImage reloads it from settings for
        /// each new panorama.
        /// </summary>
        private bool _rotationDirection;
        /// <summary>
        /// Width of one full set of columns, taken from the first tile times the column count, so
        /// all tiles are assumed to share that width.
        /// </summary>
        private double _totalPanoramaImageWidth;
        /// <summary>
        /// Counts every render callback since the last reset; it drives both the frame skipping and
        /// the debug FPS figures.
        /// </summary>
        private int _frameCounter;
        private int _framesDrawnCounter;
        private int _retries;

        private static Logger _logger = LogManager.GetCurrentClassLogger();


        public MainWindow()
        {            
            // Values above 4 fall back to 2; any other stored value is used as is and becomes the
            // divisor in drawPanoramaImage.
            _framerateFactor = Properties.Settings.Default.frameRate > 4 ? 2 : Properties.Settings.Default.frameRate; //defaulting the factor - temporary fix - user can not change it through GUI
            _rotationSpeed = Properties.Settings.Default.rotationSpeed;
            _rotationDirection = Properties.Settings.Default.rotationDirection;
            // Uses the Windows Forms screen list because WPF alone gives no monitor count; the
            // result picks the loading layout.
            _isScreenCountOdd = System.Windows.Forms.Screen.AllScreens.Count() % 2 == 1;
            // Set before InitializeComponent so every binding in the XAML resolves against this
            // window's own properties as soon as it is created.
            this.DataContext = this;

            InitializeComponent();
            // The canvas is made as tall as the primary screen, matching the height given to every
            // image tile.
            this.PelravexCanvas.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            this.KeyUp += new KeyEventHandler(ScreenSaver_KeyUp);
            this.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);

            LogoVisible = Visibility.Visible;
            LocationText = "Loading image repository...";

            _instanceRepository = new InstanceRepository();
            // Must finish before runScreenSaver, which asks the repository whether it has images
            // and moves to its first instance.
            _instanceRepository.initializeInstanceRepository();

            LocationText = "Checking for new version of the screensaver..."; //title
            Helpers.Updates.VersionChecker versionChecker = new Helpers.Updates.VersionChecker();
            versionChecker.isUpdateAvailable();

            LocationText = "Initialization complete."; //title
            // Subscribed once for the window's lifetime; the handler does nothing until the canvas
            // is made visible.
            System.Windows.Media.CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);

            // Runs after the repository is ready and the render hook is attached, so the first
            // panorama can start straight away.
            runScreenSaver();

            System.Windows.Application.Current.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
        }

        private void runScreenSaver()
        {
            // With nothing to show, the loading screen stays up with an explanatory message and no
            // timers are created, so the rotation never starts. A repository mode of 2 selects a
            // different message from the other modes.
            if (!_instanceRepository.hasImages())
            {
                if (Properties.Settings.Default.instanceRepositoryMode == 2)
                {
                    LoadingScreenInfoText = Properties.Resources.local_images_none_found;
                }
                else
                {
                    LoadingScreenInfoText = Properties.Resources.instance_information_not_available;
                }

                return;
            }

            // All timers are created here, before the first animateNextImage call, because that
            // call and stopTimers use every one of them.
            initializeLoadingScreenTimer();
            initializePanoramaImageVisibilityTimer();
            initializeLoadingScreenElapseBeforeLoadingImageTimer();
            initializeAutoChangeImageDelayedTimer();
            initializeKeyInfoTimer();

            // Moves one step forward from the repository's starting position to the first panorama
            // shown.
            animateNextImage(1);
        }

        private void showLoadingScreen()
        {
            LogoVisible = Visibility.Visible;
            CanvasVisible = Visibility.Hidden;
            LocationInfoVisible = Visibility.Hidden; // bottom left (date + location)
        }

        private void showScreenSaverAnimation()
        {
            LogoVisible = Visibility.Hidden;
            CanvasVisible = Visibility.Visible;
            LocationInfoVisible = Properties.Settings.Default.showDateLocationOnScreen ? Visibility.Visible : Visibility.Hidden; // bottom left (date + location)

            if (MessageCenter.Messages.Count > 0)
            {
                showKeyInfoAndMessageCenter();
                _keyInfoTimer.Enabled = true;//display help and command line with timer
            }
        }

        private void animateNextImage(int positionChange)
        {
            // Stopping every timer first keeps a pending switch, retry or preload from one
            // panorama from firing into the next.
            stopTimers();
            _retries = 0;
            _switchTarget = 1;
            // positionChange is relative: 1 is the next instance, -1 the previous one, and a
            // switch timer may pass a larger value to skip instances that failed to load.
            _instanceRepository.moveNext(positionChange);
            LocationText = _instanceRepository.CurrentInstance.Name;
            LoadingScreenInfoText = "";
            showLoadingScreen();
            // Both timers are one-shot and start together: the preload fires after 1 second and
            // the loading screen is checked after 3, giving the fetch a head start before the
            // first readiness check.
            _loadingScreenElapseBeforeLoadingImageTimer.Enabled = true;
            _loadingScreenTimer.Enabled = true;
        }

        private void preparePanoramaImage()
        {
            RenderOptions.SetBitmapScalingMode(PelravexCanvas, BitmapScalingMode.HighQuality);

            // Restores the saved direction because the bounce logic may have flipped it while the
            // previous panorama was shown.
            _rotationDirection = Properties.Settings.Default.rotationDirection;

            // Drops the previous panorama's tiles so only the new entry's images sit on the
            // canvas.
            PelravexCanvas.Children.Clear();

            // Each part gets a new Image control stored back on the part, so the later layout and
            // drawing code can position it by its column and read its ActualWidth.
            foreach (var item in _displayedEntry.PreparationResult.ImageSourcesAndDetails)
            {
                item.PreparedImage = new System.Windows.Controls.Image() { Source = item.BitmapImage };
                // Only the height is fixed; with no width given, each tile's width follows from
                // its bitmap's aspect ratio.
                item.PreparedImage.Height = SystemParameters.PrimaryScreenHeight;
                item.PreparedImage.SnapsToDevicePixels = true;
                PelravexCanvas.Children.Add(item.PreparedImage);
                RenderOptions.SetCachingHint(item.PreparedImage, CachingHint.Cache);
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Runs on every WPF render pass, which is why drawPanoramaImage counts frames instead
            // of using elapsed time; nothing is drawn while the loading screen is shown.
            if (CanvasVisible == Visibility.Visible)
            {
                if (Properties.Settings.Default.debug_mode)
                {
                    drawDebugInfo();
                }

                drawPanoramaImage();
            }
        }

        private void checkForPanoramaType()
        {
            _panoramaIsStatic = false;
            // Panoramas covering less than a full circle have two ends, so they bounce back and
            // forth instead of wrapping around.
            _panoramaIsBouncing = _displayedEntry.Instance.ViewAngleDegree < 360;

            // The tiles were only just added to the canvas; forcing a layout pass makes their
            // ActualWidth valid for the width sums below.
            this.UpdateLayout();

            // For example, tiles 1000 pixels wide in 4 columns give a total of 4000.
            _totalPanoramaImageWidth = Math.Floor(_displayedEntry.PreparationResult.ImageSourcesAndDetails.First().PreparedImage.ActualWidth * _displayedEntry.PreparationResult.ColumnsCount);

            //Cloning the column elements and inserting the new column in between when column count is very low - introducing a cloning column will no affect the visual look
            if (!_panoramaIsBouncing && (_totalPanoramaImageWidth - _displayedEntry.PreparationResult.ImageSourcesAndDetails.First().PreparedImage.ActualWidth < (int)SystemParameters.VirtualScreenWidth)
                && _totalPanoramaImageWidth - 300 >= (int)SystemParameters.VirtualScreenWidth)
            {
                // Clones go into the columns after the original ones; with 4 original columns a
                // tile in column 1 gets a clone in column 5, so the row repeats once more before
                // the wrap-around in drawPanoramaImage moves it.
                var clonedList = new List<ImagePart>();

                foreach (var item in _displayedEntry.PreparationResult.ImageSourcesAndDetails)
                {
                    var clonedItem = new ImagePart(null, item.Column + _displayedEntry.PreparationResult.ColumnsCount, item.Row);
                    clonedItem.PreparedImage = new System.Windows.Controls.Image() { Source = item.BitmapImage.Clone() };
                    clonedList.Add(clonedItem);
                    clonedItem.PreparedImage.Height = SystemParameters.PrimaryScreenHeight;
                    clonedItem.PreparedImage.SnapsToDevicePixels = true;
                    PelravexCanvas.Children.Add(clonedItem.PreparedImage);
                    RenderOptions.SetCachingHint(clonedItem.PreparedImage, CachingHint.Cache);
                }

                // The clones join the entry's parts list so drawing and wrapping treat them like
                // the originals. _totalPanoramaImageWidth is not recomputed, so _moved still wraps
                // after one original set, where the view repeats.
                _displayedEntry.PreparationResult.ImageSourcesAndDetails.AddRange(clonedList);
                _displayedEntry.PreparationResult.ColumnsCount += clonedList.Count();
            }

            // Panoramas less than 300 pixels wider than all monitors together are held still. For
            // a 3840-pixel virtual screen, a 3500-pixel panorama is static, while 4200 would
            // scroll.
            if (_totalPanoramaImageWidth - 300 < (int)SystemParameters.VirtualScreenWidth)
            {
                _panoramaIsStatic = true;

                foreach (var item in _displayedEntry.PreparationResult.ImageSourcesAndDetails)
                {
                    // Centres the row on the virtual screen: with a 3840-pixel screen, a
                    // 3500-pixel panorama and 1000-pixel tiles, column 0 starts at 1920 - 1750 =
                    // 170 and column 1 at 1170.
                    var halfScreenWidthPos = (int)SystemParameters.VirtualScreenWidth / 2 - _totalPanoramaImageWidth / 2 + Math.Floor(item.PreparedImage.ActualWidth) * item.Column;
                    Canvas.SetLeft(item.PreparedImage, halfScreenWidthPos);
                }
            }
        }

        private void drawPanoramaImage()
        {
            _frameCounter++; //has to be implemented this way due to refresh rate fluctetuation depending on what pc is doing - see stopwatch output in debug mode

            // With a factor of 2 only every second render pass moves the tiles, so at 60 render
            // passes per second and speed 1 the panorama moves 30 pixels per second; a factor of 1
            // moves it on every pass.
            if (_frameCounter % _framerateFactor == 0 && !_panoramaIsStatic)
            {
                _framesDrawnCounter++;

                // Speed is applied with the sign of the current direction, so in the bouncing case
                // a flip made for one frame takes effect on the next drawn frame.
                _moved += _rotationDirection ? _rotationSpeed : -_rotationSpeed;

                // Once the offset passes a full panorama width it restarts at 0, which shows the
                // same view and keeps _moved from growing without limit.
                if ((!_rotationDirection && _moved < -_totalPanoramaImageWidth) || (_rotationDirection && _moved > _totalPanoramaImageWidth))
                {
                    _moved = 0;
                }

                foreach (var item in _displayedEntry.PreparationResult.ImageSourcesAndDetails)
                {
                    // Tile position is the shared offset plus the tile's column slot; the widths
                    // are floored so neighbouring tiles meet on whole pixels.
                    var leftValue = _moved + Math.Floor(item.PreparedImage.ActualWidth) * item.Column;

                    if (_panoramaIsBouncing == false)
                    {
                        //move the control to the end of the row
                        if (!_rotationDirection && leftValue < -Math.Floor(item.PreparedImage.ActualWidth))
                        {
                            // A tile that has gone fully off the left edge jumps one full row to
                            // the right. With 1000-pixel tiles, 4 columns and _moved at -1500,
                            // column 0 sits at -1500 and is moved to 2500, behind column 3.
                            leftValue += Math.Floor(item.PreparedImage.ActualWidth) * _displayedEntry.PreparationResult.ColumnsCount;
                        }

                        //move the control to the start of the row
                        if (_rotationDirection && leftValue > (int)SystemParameters.VirtualScreenWidth)
                        {
                            // The mirror case for rightward movement: a tile past the right edge
                            // of the virtual screen jumps one full row back to the left.
                            leftValue -= Math.Floor(item.PreparedImage.ActualWidth) * _displayedEntry.PreparationResult.ColumnsCount;
                        }
                    }
                    else
                    {
                        //bounce algorithm
                        if (item.Column == 0)
                        {
                            // Only column 0 is checked, since its position marks the panorama's
                            // left edge; moving right, the turn happens once that edge reaches the
                            // screen's left side.
                            if (_rotationDirection && leftValue >= 0)
                            {
                                _rotationDirection = !_rotationDirection;
                            }

                            // Moving left, the turn happens when the right end of the panorama,
                            // column 0's position plus the total width, reaches the right edge of
                            // the virtual screen.
                            if (!_rotationDirection && leftValue <= (int)SystemParameters.VirtualScreenWidth - _totalPanoramaImageWidth)
                            {
                                _rotationDirection = !_rotationDirection;
                            }
                        }
                    }

                    Canvas.SetLeft(item.PreparedImage, leftValue);
                }
            }
        }

        private void drawDebugInfo()
        {
            // A zero frame count means a reset has just happened, so the stopwatch restarts with
            // the counting.
            if (_frameCounter == 0)
            {
                _stopwatch.Start();
            }

            // Averages since the last reset: 600 render passes in 10 seconds give 60. Values of 0
            // are not shown, so the labels keep their previous text.
            var framesPrSecond = (long)(_frameCounter / _stopwatch.Elapsed.TotalSeconds);

            if (framesPrSecond > 0)//stopwatch performed badly at start and carried it with it a few more rounds - screwed up the FPS output
            {
                FPS.Content = framesPrSecond.ToString();
                Total.Content = _frameCounter;
                // Negated so that scrolling to the left, which makes _moved negative, is shown as
                // a positive distance.
                Moved.Content = -_moved;
                Elapsed.Content = _stopwatch.Elapsed.TotalSeconds;
                FPSDrawn.Content = ((long)(_framesDrawnCounter / _stopwatch.Elapsed.TotalSeconds)).ToString();
            }
        }

        /// <summary>
        /// Called before each new panorama is laid out so the scroll starts at offset 0 and the
        /// debug averages cover only that panorama.
        /// </summary>
        private void resetPositionAndDebugInfo()
        {
            _frameCounter = 0;
            _framesDrawnCounter = 0;
            _moved = 0;
            _stopwatch.Reset();
        }

        /// <summary>
        /// Main purpose is to prevent new retrievals while loading screen is still shown
        /// </summary>
        private void initializeLoadingScreenElapseBeforeLoadingImageTimer()
        {
            _loadingScreenElapseBeforeLoadingImageTimer = new System.Timers.Timer();
            _loadingScreenElapseBeforeLoadingImageTimer.Elapsed += new ElapsedEventHandler(_loadingScreenElapseBeforeLoadingImageTimer_Elapsed);
            _loadingScreenElapseBeforeLoadingImageTimer.Interval = _waitBeforeImagePreloadDuration * 1000;
            // One-shot; animateNextImage enables it again for each panorama.
            _loadingScreenElapseBeforeLoadingImageTimer.AutoReset = false;
        }

        /// <summary>
        /// Triggers when _autoChangeImageTimer has expired and a new image still has not been received
        /// </summary>
        private void initializeAutoChangeImageDelayedTimer()
        {
            _autoChangeImageDelayedTimer = new System.Timers.Timer();
            _autoChangeImageDelayedTimer.Interval = _autoChangeImageDelayedDuration * 1000;
            _autoChangeImageDelayedTimer.Elapsed += new ElapsedEventHandler(_autoChangeImageDelayedTimer_Elapsed);
            // One-shot; each handler run decides for itself whether to enable it again.
            _autoChangeImageDelayedTimer.AutoReset = false;
        }

        private void initializeKeyInfoTimer()
        {
            // This timer repeats by default; its handler disables it after the first run, so it
            // acts as a one-time delay.
            _keyInfoTimer = new System.Timers.Timer();
            _keyInfoTimer.Interval = _keyInfoTimerDuration * 1000;
            _keyInfoTimer.Elapsed += new ElapsedEventHandler(_keyInfoTimer_Elapsed);
        }

        private void initializePanoramaImageVisibilityTimer()
        {
            _autoChangeImageTimer = new System.Timers.Timer();
            // The showLocationDuration setting is in seconds; zero or a negative value falls back
            // to 120000 ms, two minutes.
            _autoChangeImageTimer.Interval = Properties.Settings.Default.showLocationDuration > 0 ? Properties.Settings.Default.showLocationDuration * 1000 : 120000;
            _autoChangeImageTimer.Elapsed += new ElapsedEventHandler(SwitchToNextImage);
            _autoChangeImageTimer.AutoReset = false;
        }

        /// <summary>
        /// Time between retries when results are not ready by timer elapse
        /// </summary>
        private void initializeLoadingScreenTimer()
        {
            _loadingScreenTimer = new System.Timers.Timer();
            _loadingScreenTimer.Elapsed += new ElapsedEventHandler(_loadingScreenTimer_Elapsed);
            _loadingScreenTimer.Interval = _loadingScreenDuration * 1000;
            _loadingScreenTimer.AutoReset = false;
        }

        /// <summary>
        /// The key-info timer is left running because it only hides help text and messages and is
        /// independent of the panorama cycle.
        /// </summary>
        private void stopTimers()
        {
            _autoChangeImageTimer.Enabled = false;
            _autoChangeImageDelayedTimer.Enabled = false;
            _loadingScreenTimer.Enabled = false;
            _loadingScreenElapseBeforeLoadingImageTimer.Enabled = false;
        }

        private async void _loadingScreenElapseBeforeLoadingImageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _logger.Info("loadingScreenElapseBeforeLoadingImageTimer_Elapsed");
            // The first run, and any run after a shown entry cleared the cache, start from an
            // empty placeholder entry.
            if (_cachedEntry == null)
            {
                _cachedEntry = new InstanceRepositoryEntry(_instanceRepository.CurrentInstance, new PanoramaImagePreparationResult(PanoramaImageReadyStates.State.Uninitialized));
            }

            // Skips the fetch when the cache already holds a ready image for the instance now
            // current; that is the usual case after a forward move, because the previous
            // loading-screen handler prefetched exactly this instance.
            if (_cachedEntry.PreparationResult.State != PanoramaImageReadyStates.State.ImageReady || _cachedEntry.Instance.ID != _instanceRepository.CurrentInstance.ID)
            {
                _cachedEntry.PreparationResult = new PanoramaImagePreparationResult(PanoramaImageReadyStates.State.Uninitialized);
                var instance = _cachedEntry.Instance = _instanceRepository.CurrentInstance;
                // While this await runs, the entry carries the Uninitialized placeholder set
                // above, so a loading-screen check in the meantime treats the instance as not
                // ready and retries.
                var result = await instance.ImageSourceAndDetailsProvider.getPanoramaImage();
                // A result that comes after the cache has moved on to another instance is dropped.
                if (_cachedEntry?.Instance.ID == instance.ID) _cachedEntry.PreparationResult = result;
                _logger.Info("Instance " + instance.ID + ": " + instance.Name + " caching result: " + result.State.ToString() + ", " + "Source: " + "_loadingScreenElapseBeforeLoadingImageTimer_Elapsed");
            }
        }

        /// <summary>
        /// Fires when the current panorama's show time ends; it switches only when the prefetched
        /// entry is the instance _switchTarget steps ahead and its image is ready, and otherwise
        /// hands over to the 30-second delayed timer while the current panorama stays on screen.
        /// </summary>
        private void SwitchToNextImage(Object source, ElapsedEventArgs e)
        {
            // 1) Is it ready?
            // 1.1) Yes? animateNextImage
            // 1.2) No?  timer has elapsed showMessage try timer again but incremenet switch to trigger next animateNextImage(switchTarget +1)

            var possibleNext = _instanceRepository.getNext(_switchTarget);

            // Compares by instance ID, so a ready cache for a different instance, such as one
            // fetched after a Left key move, does not count as a match.
            if (_cachedEntry.Instance.ID == possibleNext.ID && _cachedEntry.PreparationResult.State == PanoramaImageReadyStates.State.ImageReady)
            {
                animateNextImage(_switchTarget);
            }
            else
            {
                showMessage("Loading " + possibleNext.Name + " is taking longer than expected. Current Panorama visibility time extended.");
                showKeyInfoAndMessageCenter();
                _autoChangeImageDelayedTimer.Enabled = true;
            }
        }

        private async void _autoChangeImageDelayedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Repeats the readiness check after the 30-second extension; if it fails again, the
            // pending instance is skipped and the one after it is fetched directly.
            var possibleNext = _instanceRepository.getNext(_switchTarget);

            if (_cachedEntry.Instance.ID == possibleNext.ID && _cachedEntry.PreparationResult.State == PanoramaImageReadyStates.State.ImageReady)
            {
                animateNextImage(_switchTarget);
            }
            else
            {
                // For example, with _switchTarget at 1 and the next instance still not ready, the
                // target becomes 2, the instance after it is fetched, and a later success calls
                // animateNextImage(2), which then moves two steps.
                _switchTarget++;
                var oldPossibleNextName = possibleNext.Name;
                possibleNext = _instanceRepository.getNext(_switchTarget);
                showMessage("Unable to load " + oldPossibleNextName + ". Loading " + possibleNext.Name);
                showKeyInfoAndMessageCenter();
                // Enabled again before the fetch starts, so the next check comes 30 seconds later
                // whether or not this fetch has finished.
                _autoChangeImageDelayedTimer.Enabled = true;

                //try retrieving next instance in case it's _loadingScreenElapseBeforeLoadingImageTimer_Elapsed's turn that didnt get any image and thus screws up moveNext()
                var instance = _cachedEntry.Instance = possibleNext;
                var result = await instance.ImageSourceAndDetailsProvider.getPanoramaImage();
                // A result that comes after the cache has moved on to another instance is dropped.
                if (_cachedEntry?.Instance.ID == instance.ID) _cachedEntry.PreparationResult = result;
                _logger.Info("Instance " + instance.ID + ": " + instance.Name + " caching result: " + result.State.ToString() + ", " + "Source: " + "_autoChangeImageDelayedTimer_Elapsed");
            }
        }

        private async void _keyInfoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The message list is bound to the UI, so it is cleared on the Dispatcher rather than
            // on the timer's thread.
            await Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                MessageCenter.Messages.Clear();
            }));

            _keyInfoTimer.Enabled = false; //Simulating a DoOne design
            KeyInfoVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the cached entry to the display and builds the canvas; it returns true only if all
        /// four UI steps ran.
        /// </summary>
        private async Task<bool> showCachedPanoramaImage()
        {
            // A new entry object is made for the display, so later changes to _cachedEntry's
            // fields cannot alter what is on screen.
            _displayedEntry = new InstanceRepositoryEntry(_cachedEntry.Instance, _cachedEntry.PreparationResult);
            _logger.Info("Instance " + _displayedEntry.Instance.ID + ": " + _displayedEntry.Instance.Name + " shown, " + "Source: " + "showCachedPanoramaImage()");
            // Clearing the cache tells the callers that a new prefetch entry must be built.
            _cachedEntry = null;
            OnPropertyChanged(nameof(CustomerLogo));
            OnPropertyChanged(nameof(ScreenSaverImageDateTime));

            bool displayResult = false;

            try
            {
                // Timer handlers run on thread-pool threads, while canvas and Image controls may
                // only be touched on the UI thread, so the layout work is sent to the Dispatcher
                // and awaited.
                await Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    preparePanoramaImage(); //expensive - don't do on ready
                    resetPositionAndDebugInfo(); //needed at this stage regardless of a successful preparePanoramaImage()
                    checkForPanoramaType(); // expensive - don't do on ready
                    loadingComplete(); //stop loadingScreenTimer, start autoChangeImageTimer, set LocationText
                    displayResult = true;
                }));
            }
            catch(Exception e)
            {
                _logger.Log(LogLevel.Error, "Error filling panel with image parts: " + e.Message);
            }
            
            return displayResult;
        }


        /// <summary>
        /// Fires 3 seconds after a panorama is chosen, and again after each retry; it shows the
        /// cached image when ready, otherwise waits up to _maxRetries more periods before moving on
        /// by one.
        /// </summary>
        private async void _loadingScreenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _logger.Info("Loading Screen Timer elapsed at " + DateTime.Now.ToLongTimeString());

            // Reads the entry the preload timer made 1 second earlier; while that fetch is still
            // running its state is the Uninitialized placeholder.
            if (_cachedEntry.PreparationResult.State == PanoramaImageReadyStates.State.ImageReady)
            {
                if (await showCachedPanoramaImage())
                {
                    // showCachedPanoramaImage has just set the cache to null, so a new entry is
                    // built here for the prefetch.
                    if (_cachedEntry == null)
                    {
                        _cachedEntry = new InstanceRepositoryEntry(_instanceRepository.CurrentInstance, new PanoramaImagePreparationResult(PanoramaImageReadyStates.State.Uninitialized));
                    }
                    // Prefetches the next instance while the current one is shown, so that
                    // SwitchToNextImage usually finds it ready when the show time ends.
                    var instance = _cachedEntry.Instance = _instanceRepository.getNext(1);
                    var result = await instance.ImageSourceAndDetailsProvider.getPanoramaImage();
                    // A result that comes after the cache has moved on to another instance is dropped.
                    if (_cachedEntry?.Instance.ID == instance.ID) _cachedEntry.PreparationResult = result;
                    _logger.Info("Instance " + instance.ID + ": " + instance.Name + " caching result: " + result.State.ToString() + ", " + "Source: " + "_loadingScreenTimer_Elapsed");
                }
                else
                {
                    // A panorama that could not be laid out is skipped like one that never loaded.
                    animateNextImage(1);
                }
            }
            else if (_retries < _maxRetries)
            {
                // The announced wait counts the periods still allowed: on the first retry it is 3
                // × (4 - 0) = 12 seconds, then 9, 6 and 3, so an instance gets about 15 seconds in
                // total before it is skipped.
                showMessage(string.Format("Loading instance " + _cachedEntry.Instance.Name + " takes longer than expected{0}Loading time extended - waiting " + _loadingScreenDuration * (_maxRetries - _retries) + " more seconds before switching to next instance", Environment.NewLine));
                _retries++;
                _loadingScreenTimer.Enabled = true; //try again
            }
            else
            {
                // After the last retry the cycle moves one step forward, which fetches that
                // instance from scratch through the preload timer.
                _retries = 0;
                animateNextImage(1);//handle when callback returns with a positive response
            }
        }

        /// <summary>
        /// Runs on the UI thread inside showCachedPanoramaImage; starting the show-time timer here
        /// means it counts from when the panorama appears, not from when it was chosen.
        /// </summary>
        private void loadingComplete()
        {
            _loadingScreenTimer.Enabled = false;
            LocationText = _instanceRepository.CurrentInstance.Name;
            showScreenSaverAnimation();
            _autoChangeImageTimer.Enabled = true;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Saves speed and frame factor only; the rotation direction is read from settings but not
        /// written back here.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Properties.Settings.Default.rotationSpeed = _rotationSpeed;
            Properties.Settings.Default.frameRate = _framerateFactor;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Only the listed keys are marked handled on key down; every other key closes the window.
        /// The actions themselves happen on key up.
        /// </summary>
        private void ScreenSaver_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                    e.Handled = true; //don't pass to event to Closing event
                    break;
                case Key.Add:
                case Key.OemPlus:
                    e.Handled = true;//don't pass to event to Closing event
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = true;//don't pass to event to Closing event
                    break;
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Arrow keys change the panorama, plus and minus change speed, and 1 to 4 set the frame
        /// factor; each change is shown in the message list and the key help.
        /// </summary>
        private void ScreenSaver_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {

                case Key.Left:
                    _logger.Info(e.Key.ToString());
                    handleArrowPress(-1);
                    e.Handled = true;
                    break;
                case Key.Right:
                    _logger.Info(e.Key.ToString());
                    handleArrowPress(1);
                    e.Handled = true;
                    break;
                case Key.Add:
                case Key.OemPlus:
                    e.Handled = true;//don't pass to event to Closing event
                    // Speed stays between 1 and 5: pressing plus at 5 keeps 5, pressing minus at 1
                    // keeps 1.
                    _rotationSpeed = _rotationSpeed >= 5 ? 5 : _rotationSpeed + 1;
                    showKeyUpMessage("Rotation speed increased to " + _rotationSpeed + " of 5");
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = true;//don't pass to event to Closing event
                    _rotationSpeed = _rotationSpeed <= 1 ? 1 : _rotationSpeed - 1;
                    showKeyUpMessage("Rotation speed decreased to " + _rotationSpeed + " of 5");
                    break;
                // Higher levels give smaller factors, so the panorama moves on more render passes
                // in smaller time gaps: level 1 moves every fourth pass, level 4 on every pass.
                case Key.D1:
                    e.Handled = true;
                    _framerateFactor = 4;
                    showKeyUpMessage("Scrolling easing set to level 1 of 4");
                    break;
                case Key.D2:
                    e.Handled = true;
                    _framerateFactor = 3;
                    showKeyUpMessage("Scrolling easing set to level 2 of 4");
                    break;
                case Key.D3:
                    e.Handled = true;
                    _framerateFactor = 2;
                    showKeyUpMessage("Scrolling easing set to level 3 of 4");
                    break;
                case Key.D4:
                    e.Handled = true;
                    _framerateFactor = 1;
                    showKeyUpMessage("Scrolling easing set to level 4 of 4");
                    break;
            }
        }

        private void showKeyUpMessage(string message)
        {
            showMessage(message);
            showKeyInfoAndMessageCenter();
        }

        private void showKeyInfoAndMessageCenter()
        {
            KeyInfoVisible = Visibility.Visible;
            _keyInfoTimer.Enabled = false; // enabling a running timer alone would not restart it
            _keyInfoTimer.Enabled = true; //reinitialize timer which cause keyinfo to hide again
        }

        /// <summary>
        /// While the date and location panel is visible the message goes to the message list;
        /// otherwise it replaces the loading-screen info text. Both are updated through the
        /// Dispatcher because timer handlers call this off the UI thread.
        /// </summary>
        private async void showMessage(string message)
        {
            await this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                if (LocationInfoVisible == Visibility.Visible)
                {
                    MessageCenter.Messages.Add(message);
                }
                else
                {
                    LoadingScreenInfoText = message;
                }
            }));
        }

        /// <summary>
        /// Drops arrow presses that come within 250 ms of the last accepted one; a second press 100
        /// ms after the first is ignored, while one after 300 ms moves again.
        /// </summary>
        private void handleArrowPress(int positionchange)
        {
            if (DateTime.Now.Subtract(_lastHandledKeyPress).TotalMilliseconds > 250)
            {
                _lastHandledKeyPress = DateTime.Now;
                animateNextImage(positionchange);
            }
        }
    }
}
