/*
 * Shows replay progress across a set of replay files and lets the user start, stop and set the
 * replay speed, by reading and writing values on a parameter server and a transceiver manager.
 * AcquireServices must run first: it stores the transceiver manager, starts the progress timer and
 * subscribes the parameter proxies whose change events drive Play, the Stop button, the file name
 * and the speed slider. Every 500 ms the timer polls the current file and its byte offset and
 * turns them into Percent, using per-file size shares that are rebuilt whenever the operation mode
 * becomes "Replay". The slider position maps to a ping mode and interval, and incoming interval
 * changes map back to a slider position. ReleaseServices stops the timer, unsubscribes and
 * detaches the handlers so that AcquireServices can run again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.TransceiverManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.ScreenManagement.WindowManager
{
    /// <summary>
    /// Interaction logic for ReplayLine.xaml
    /// </summary>
    public partial class ReplayLine : INotifyPropertyChanged, IComponentRunControl, ILanguageUser, IDataSourceObserver
    {
        /// <summary>
        /// Ping intervals in milliseconds for each replay speed, so each doubling of speed halves
        /// the interval.
        /// </summary>
        private enum PingInterval
        {
            Speed1X = 2000,
            Speed2X = 1000,
            Speed4X = 500,
            Speed8X = 250
        }

        /// <summary>
        /// ButtonPlayClick passes this value to StartPlay, and ParameterReplayStateValueChangeEvent
        /// sets it from the server's play state.
        /// </summary>
        private bool _play = true;

        /// <summary>
        /// Each proxy is bound to its server path in InitializeParameters and subscribed there as a
        /// set.
        /// </summary>
        private readonly StringParameterProxy _parameterReplayState = new StringParameterProxy();
        private readonly StringParameterProxy _parameterPingMode = new StringParameterProxy();
        private readonly StringParameterProxy _parameterReplayFileName = new StringParameterProxy();
        private readonly IntParameterProxy _parameterPingInterval = new IntParameterProxy();
        private readonly StringParameterProxy _parameterOperationMode = new StringParameterProxy();
        /// <summary>
        /// Prefix of the server application the parameter set subscribes under;
        /// NotifyActiveSourceChanged replaces it.
        /// </summary>
        private string _serverApplicationPrefix = "Local";
        private bool _stopped = true;
        /// <summary>
        /// Started in the constructor, but its handler does nothing until AcquireServices has set
        /// _transceiverManager. System.Timers.Timer raises Elapsed on a thread-pool thread, which
        /// is why the file lists need a lock.
        /// </summary>
        private readonly System.Timers.Timer _timerProgress = new System.Timers.Timer(500);
        private readonly List<string> _listReplayFiles = new List<string>(5);
        private string _replayFile = string.Empty;
        /// <summary>
        /// Each file's share of the total replay size as a fraction from 0 to 1, in the same order
        /// as _listReplayFiles. For example, files of 300 and 100 bytes give 0.75 and 0.25.
        /// </summary>
        private readonly List<double> _fileSizesInPercent = new List<double>(5);
        /// <summary>
        /// The progress timer reads the file list and its shares on a thread-pool thread while a
        /// change of operation mode rebuilds them, so both hold this lock.
        /// </summary>
        private readonly object _replayFilesLock = new object();
        private string _totalSize = Properties.Resources.TotalReplaySize;


        /// <summary>
        /// Cleared when the operation mode is anything other than "Replay". While it is clear, the
        /// timer stops polling and no ping mode or interval is written.
        /// </summary>
        private bool _inReplay = true;
        private double _speed;
        private double _percent;

        private string _fileName = Properties.Resources.NoReplayFile;
        private string _toolTipReplayFile;
        private string _toolTipReplaySize = "0 K";
        private string _toolTipReplaySpeed = string.Empty;
        /// <summary>
        /// Label texts used to compose the tooltips. LoadTexts reloads them when the language
        /// changes.
        /// </summary>
        private string _singleStep = Properties.Resources.SingleStep;
        private string _replaySpeed = Properties.Resources.Speed;
        private string _maximumSpeed = Properties.Resources.MaximumSpeed;
        string _replayFileName = Properties.Resources.ReplayFile;

        private ServiceLocator _locator;
        /// <summary>
        /// Kept so that the replay dialog can be initialized with the same service provider.
        /// </summary>
        private IServiceProvider _integrator;
        private const string ReplayFiles = "";
        private ParameterProxySet _parameterSet;
        /// <summary>
        /// Null until AcquireServices sets it and again after ReleaseServices, so it also acts as
        /// the switch for progress polling and the Stop button.
        /// </summary>
        private IParameterProviderDN _transceiverManager;

        /// <summary>
        /// Sum in bytes of the lengths of the listed files that exist. While it is 0,
        /// CalculateProgressPosition leaves Percent unchanged.
        /// </summary>
        private long _totalReplaySize;
        /// <summary>
        /// Byte offset within the current replay file, as reported by the transceiver manager.
        /// </summary>
        private long _replayFileOffset;


        public string ToolTipReplaySpeed
        {
            get
            {
                return _toolTipReplaySpeed;
            }
            set
            {
                _toolTipReplaySpeed = value;
                Notify("ToolTipReplaySpeed");
            }
        }

        public string ToolTipReplayFile
        {
            get
            {
                return _toolTipReplayFile;
            }
            set
            {
                _toolTipReplayFile = value;
                Notify("ToolTipReplayFile");
            }
        }

        public string ToolTipReplaySize
        {
            get
            {
                return _toolTipReplaySize;
            }
            set
            {
                _toolTipReplaySize = value;
                Notify("ToolTipReplaySize");
            }
        }

        /// <summary>
        /// Holds a fraction from 0 to 1, not 0 to 100, as computed by CalculateProgressPosition.
        /// </summary>
        public double Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                Notify("Percent");
            }
        }

        /// <summary>
        /// The setter stores the value without raising PropertyChanged. UpdateSpeed raises "Speed"
        /// once it has applied the value.
        /// </summary>
        public double Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        /// <summary>
        /// Maps the slider position to server settings: 0 is single step, 1 to 4 give intervals of
        /// 2000, 1000, 500 and 250 ms, and anything above 4 is maximum speed. A value such as 1.5,
        /// or a negative value, matches no branch, so only the notification is raised.
        /// </summary>
        private void UpdateSpeed()
        {
            if (_speed == 0)
            {
                SetPingMode("Single step");
                ToolTipReplaySpeed = _singleStep;
            }
            else if (_speed == 1)
            {
                // SetInterval also switches the ping mode to "Interval" before it writes the
                // value.
                SetInterval((int)PingInterval.Speed1X);
                ToolTipReplaySpeed = _replaySpeed + ": x1";
            }
            else if (_speed == 2)
            {
                SetInterval((int)PingInterval.Speed2X);
                ToolTipReplaySpeed = _replaySpeed + ": x2";
            }
            else if (_speed == 3)
            {
                SetInterval((int)PingInterval.Speed4X);
                ToolTipReplaySpeed = _replaySpeed + ": x4";
            }
            else if (_speed == 4)
            {
                SetInterval((int)PingInterval.Speed8X);
                ToolTipReplaySpeed = _replaySpeed + ": x8";
            }
            else if (_speed > 4)
            {
                SetPingMode("Maximum");
                ToolTipReplaySpeed = _maximumSpeed;
            }

            Notify("Speed");
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                Notify("FileName");
            }
        }

        public bool Play
        {
            get { return _play; }
            set
            {
                _play = value;
                Notify("Play");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed in must match the property name exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #region Constructors

        public ReplayLine()
        {
            InitializeComponent();
            // The XAML bindings resolve against this control's own properties.
            DataContext = this;

            _timerProgress.Elapsed += TimerProgressElapsed;
            _timerProgress.Start();
        }

        #endregion

        #region Replay progress

        /// <summary>
        /// Reads the offset first and the file name second, because CalculateProgressPosition needs
        /// both from the same tick.
        /// </summary>
        private void TimerProgressElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if ((_transceiverManager != null) && (_inReplay))
            {
                GetReplayOffset();
                GetReplayFile();
                CalculateProgressPosition();
            }
        }

        /// <summary>
        /// Percent is the sum of the shares of the files before the current one, plus offset
        /// divided by total size. For example, with files of 300 and 100 bytes the shares are 0.75
        /// and 0.25, so an offset of 40 in the second file gives 0.75 + 40/400 = 0.85.
        /// </summary>
        private void CalculateProgressPosition()
        {
            lock (_replayFilesLock)
            {
                if (_totalReplaySize > 0)
                {
                    int fileIndex = _listReplayFiles.IndexOf(_replayFile);
                    double startValue = 0.0;

                    // An index of 0, or -1 when the current name is not in the list (a null name
                    // included), uses the else branch, so the offset alone counts.
                    if ((fileIndex > 0) && (fileIndex < _fileSizesInPercent.Count))
                    {
                        for (int i = 0; i < fileIndex; i++)
                        {
                            startValue += _fileSizesInPercent[i];
                        }

                        // The offset is divided by the total size, not by the file's own size, so
                        // it is already a share of the whole replay.
                        Percent = startValue + ((double)_replayFileOffset / _totalReplaySize);
                    }
                    else
                    {
                        Percent = (double)_replayFileOffset / _totalReplaySize;
                    }
                }
            }
        }

        #endregion

        #region Replay files

        /// <summary>
        /// Rebuilds the file list from the semicolon-separated "ReplayFileList" parameter. If the
        /// read fails, the list stays empty and the total stays 0, so progress stops moving until
        /// the next rebuild.
        /// </summary>
        private void InitReplayFileList()
        {
            if (_transceiverManager == null)
            {
                return;
            }

            lock (_replayFilesLock)
            {
                _listReplayFiles.Clear();
                _totalReplaySize = 0;
                _fileSizesInPercent.Clear();
                object value;
                int error;


                _transceiverManager.GetParameter_r("ReplayFileList", out value, out error);
                if (error < 0)
                {
                    return;
                }
                // Empty entries, as in an empty list, are left out, and a file that no longer
                // exists counts with size 0.
                _listReplayFiles.AddRange(((string)value).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                List<long> fileSizes = new List<long>(_listReplayFiles.Count);

                foreach (string fileName in _listReplayFiles)
                {
                    FileInfo fi = new FileInfo(fileName);
                    long length = fi.Exists ? fi.Length : 0;
                    _totalReplaySize += length;
                    fileSizes.Add(length);
                }

                if (_totalReplaySize > 0)
                {
                    // Adding 512 before dividing by 1024 rounds to the nearest K: 1536 bytes gives
                    // 2048 / 1024 = 2 K. When the total is 0, the tooltip keeps its previous text.
                    ToolTipReplaySize = _totalSize + ": " + ((_totalReplaySize + 512) / 1024) + " K";

                    foreach (long fsize in fileSizes)
                    {
                        _fileSizesInPercent.Add((double)fsize / _totalReplaySize);
                    }
                }
            }
        }

        /// <summary>
        /// When the read reports a negative error, the previous offset is kept.
        /// </summary>
        private void GetReplayOffset()
        {
            object value = 1;
            int error = 0;

            if (_transceiverManager != null)
            {
                _transceiverManager.GetParameter_r("ReplayFileOffset", out value, out error);
            }
            if (error < 0)
            {
                return;
            }
            // Unboxing with (int) requires the provider to return a boxed Int32; any other type
            // throws InvalidCastException.
            _replayFileOffset = (int)value;
        }

        /// <summary>
        /// Called only from TimerProgressElapsed, which has already checked that
        /// _transceiverManager is set. A value that is not a string becomes null.
        /// </summary>
        private void GetReplayFile()
        {
            object value;
            int error;

            _transceiverManager.GetParameter_r("ReplayFileName", out value, out error);
            if (error < 0)
            {
                return;
            }
            _replayFile = value as string;

        }

        #endregion

        #region Screen curtain

        /// <summary>
        /// Bindable value with change notification; this class only stores it.
        /// </summary>
        public double ScreenCurtainOpacity
        {
            get
            {
                return _screenCurtainOpacity;
            }
            set
            {
                _screenCurtainOpacity = value;
                Notify("ScreenCurtainOpacity");
            }
        }

        private double _screenCurtainOpacity;

        #endregion

        #region Parameter handling

        /// <summary>
        /// The handlers are attached before Subscribe, so they receive changes from the moment of
        /// subscription. A failure is logged and not rethrown, which means AcquireServices still
        /// returns true.
        /// </summary>
        private void InitializeParameters(IParameterServer parameterServer)
        {
            try
            {
                _parameterSet = new ParameterProxySet(parameterServer);

                _parameterSet.Add(_parameterReplayFileName.Initialize("TransceiverMgr/ReplayFileName"));
                _parameterSet.Add(_parameterReplayState.Initialize("OperationControl/PlayState"));
                _parameterSet.Add(_parameterPingMode.Initialize("AcousticDeviceSynchroniser/PingMode"));
                _parameterSet.Add(_parameterPingInterval.Initialize("AcousticDeviceSynchroniser/Interval"));
                _parameterSet.Add(_parameterOperationMode.Initialize("OperationControl/MainOperation"));


                if (_parameterReplayState != null)
                    _parameterReplayState.ValueChangeEvent += ParameterReplayStateValueChangeEvent;
                if (_parameterReplayFileName != null)
                    _parameterReplayFileName.ValueChangeEvent += ParameterReplayFileNameValueChangeEvent;
                if (_parameterPingInterval != null)
                    _parameterPingInterval.ValueChangeEvent += ParameterPingIntervalValueChangeEvent;
                if (_parameterOperationMode != null)
                    _parameterOperationMode.ValueChangeEvent += ParameterOperationModeValueChangeEvent;

                // Subscribes the whole set under the current server prefix.
                // NotifyActiveSourceChanged repeats this step with a new prefix.
                _parameterSet.Subscribe(_serverApplicationPrefix);

            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage("Failed in MenuManager.InitializeParameters: " + ex);
            }
        }

        /// <summary>
        /// Only writes the requested state. Play and the Stop button change in
        /// ParameterReplayStateValueChangeEvent, not here.
        /// </summary>
        private void StartPlay(bool play)
        {
            if (_parameterReplayState != null)
            {
                _parameterReplayState.SetValue(play ? "Running" : "Stopped");
                _parameterReplayState.AcceptChanges();
            }
        }

        /// <summary>
        /// Has no effect outside replay mode. The interval is written only while its proxy reports
        /// itself valid.
        /// </summary>
        private void SetInterval(int interval)
        {
            try
            {
                if ((_inReplay) && (_parameterPingMode != null) && (_parameterPingInterval != null))
                {
                    SetPingMode("Interval");
                    if (_parameterPingInterval.IsValid())
                    {
                        _parameterPingInterval.SetValue(interval);
                        _parameterPingInterval.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogExMessage("Failed setting ping interval", ex);
            }
        }

        private void SetPingMode(string pingMode)
        {
            try
            {
                if ((_inReplay) && (_parameterPingMode != null) && _parameterPingMode.IsValid())
                {
                    _parameterPingMode.SetValue(pingMode);
                    _parameterPingMode.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogExMessage("Failed setting ping mode", ex);
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Rewinds the offset to 0 before setting the state to "Stopped", so the next start begins
        /// at the start of the file. The write's error code is ignored, and nothing happens at all
        /// without a transceiver manager.
        /// </summary>
        private void ButtonStopClick(object sender, RoutedEventArgs e)
        {
            if (_transceiverManager != null)
            {
                int error;

                _transceiverManager.SetParameter_r("ReplayFileOffset", 0, out error);
                _stopped = true;
                buttonStop.IsEnabled = false;
                StartPlay(false);
            }
        }

        private void ButtonPlayClick(object sender, RoutedEventArgs e)
        {
            StartPlay(Play);
        }

        private void ButtonReplayFileClick(object sender, RoutedEventArgs e)
        {
            // The forms assembly is loaded by path from the Bin folder under the application root,
            // and the dialog is created by its type name. If that instance is null or does not
            // implement IForm2, nothing is shown.
            string dllPath = ApplicationProperties.ApplicationRootPath + "\\Bin\\CommonWpfForms.dll";
            Assembly cwf = Assembly.LoadFrom(dllPath);
            IForm2 replayDialog = cwf.CreateInstance("Lornevia.FormsAndControls.ReplayDialog") as IForm2;
            if (replayDialog != null)
            {
                replayDialog.Initialize(_integrator, null, null);
                replayDialog.Show(false);
            }
        }

        /// <summary>
        /// "Replay" turns polling on and rebuilds the file list. Any other value, including one
        /// that is not a string, turns it off but leaves the old list in place.
        /// </summary>
        private void ParameterOperationModeValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.parameterValue == null)
            {
                return;
            }

            string mode = args.parameterValue as string;

            switch (mode)
            {
                case "Replay":
                    _inReplay = true;
                    InitReplayFileList();
                    break;
                default:
                    _inReplay = false;
                    break;
            }
        }

        /// <summary>
        /// Maps the server's ping state back to a slider position. Intervals snap at the midpoints
        /// between presets: below 125 ms is maximum, below 375 ms is x8, below 750 ms is x4, below
        /// 1500 ms is x2, below 4000 ms is x1, and anything else is single step.
        /// </summary>
        private void ParameterPingIntervalValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.parameterValue == null)
            {
                return;
            }
            try
            {
                // A value that is not a boxed Int32 throws here, and the catch below logs it as a
                // warning.
                int pingInterval = (int)args.parameterValue;
                // The current ping mode takes priority over the interval. "Single step" and
                // "Maximum" set the position no matter what the interval value is.
                switch (_parameterPingMode.GetValue())
                {
                    case "Single step":
                        Speed = 0;
                        break;

                    case "Maximum":
                        Speed = 5;
                        SetPingMode("Maximum");
                        break;

                    default:
                        if (pingInterval < (int)PingInterval.Speed8X / 2)
                        {
                            Speed = 5;
                            SetPingMode("Maximum");
                        }
                        else if (pingInterval < ((int)PingInterval.Speed8X + (int)PingInterval.Speed4X) / 2)
                        {
                            Speed = 4;
                            SetPingMode("Interval");
                        }
                        else if (pingInterval < ((int)PingInterval.Speed4X + (int)PingInterval.Speed2X) / 2)
                        {
                            Speed = 3;
                            SetPingMode("Interval");
                        }
                        else if (pingInterval < ((int)PingInterval.Speed2X + (int)PingInterval.Speed1X) / 2)
                        {
                            Speed = 2;
                            SetPingMode("Interval");
                        }
                        else if (pingInterval < 2 * (int)PingInterval.Speed1X)
                        {
                            Speed = 1;
                            SetPingMode("Interval");
                        }
                        else
                        {
                            // This branch still sets "Interval", but UpdateSpeed then sees Speed 0
                            // and switches the mode to "Single step". For example, an interval of
                            // 5000 ms ends in single step.
                            Speed = 0;
                            SetPingMode("Interval");
                        }
                        break;
                }
                // Writes back the snapped preset. For example, 600 ms gives position 3 and is
                // rewritten as 500 ms. If that write comes back through this handler, each preset
                // maps to its own position, so the values settle.
                UpdateSpeed();
            }
            catch (Exception e)
            {
                MsgLog.LogWarningMessage("Parameter failed in parameter_ValueChangeEvent: " + e);
            }
        }

        /// <summary>
        /// FileName shows the name without its extension. The tooltip shows the full path and the
        /// size rounded to the nearest K (10000 bytes gives 10512 / 1024 = 10 K), but only when the
        /// file exists; otherwise it keeps its previous text.
        /// </summary>
        private void ParameterReplayFileNameValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.parameterValue != null)
            {
                string value = args.parameterValue.ToString();
                if (value.Length > 0)
                {
                    try
                    {
                        FileName = Path.GetFileNameWithoutExtension(value);

                        FileInfo fi = new FileInfo(value);

                        if (fi.Exists)
                        {
                            ToolTipReplayFile = _replayFileName + ": " + value + " (" + ((fi.Length + 512) / 1024) + " K)";
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // Thrown for path strings that FileInfo or Path reject. The error is
                        // logged and the display keeps its old values.
                        MsgLog.LogExMessage("Wrong replay filename", ex);
                    }
                }
            }
        }

        /// <summary>
        /// States other than "Running" and "Stopped" are ignored. On "Stopped", progress is
        /// recalculated at once instead of waiting for the next timer tick.
        /// </summary>
        private void ParameterReplayStateValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.parameterValue != null)
            {
                string replayState = args.parameterValue as string;

                switch (replayState)
                {
                    case "Running":
                        buttonStop.IsEnabled = true;
                        Play = true;
                        break;

                    case "Stopped":
                        Play = false;
                        buttonStop.IsEnabled = false;
                        GetReplayOffset();
                        CalculateProgressPosition();
                        break;
                }
            }
        }

        /// <summary>
        /// Server settings are written only when the mouse button is released on the slider, not on
        /// each change of Speed.
        /// </summary>
        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSpeed();
        }
        #endregion

        #region IComponentRunControl Members

        /// <summary>
        /// Does nothing and reports success. Polling is started and stopped through AcquireServices
        /// and ReleaseServices instead.
        /// </summary>
        bool IComponentRunControl.Start()
        {
            return (true);
        }

        bool IComponentRunControl.Stop()
        {
            return (true);
        }

        //**************************************************************************
        // Release Services.
        //**************************************************************************
        bool IComponentRunControl.ReleaseServices()
        {
            // Undoes what AcquireServices set up, so nothing polls or reacts once the services are
            // gone. The language and data source managers offer no way to drop an observer.
            _timerProgress.Stop();
            // Clearing this makes any later timer tick and the Stop button do nothing.
            _transceiverManager = null;
            if (_parameterSet != null)
            {
                // Null when AcquireServices never reached InitializeParameters, or when creating
                // the set threw an exception.
                _parameterSet.Unsubscribe();
            }
            // InitializeParameters adds these handlers again on every AcquireServices, so removing
            // them here keeps them from firing twice after services are acquired again.
            _parameterReplayState.ValueChangeEvent -= ParameterReplayStateValueChangeEvent;
            _parameterReplayFileName.ValueChangeEvent -= ParameterReplayFileNameValueChangeEvent;
            _parameterPingInterval.ValueChangeEvent -= ParameterPingIntervalValueChangeEvent;
            _parameterOperationMode.ValueChangeEvent -= ParameterOperationModeValueChangeEvent;
            return (true);
        }

        #endregion

        //**************************************************************************
        // Load configuration (must be implemented but is not used here).
        //**************************************************************************
        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            return (true);
        }

        //**************************************************************************
        // Acquire services.
        //**************************************************************************
        public bool AcquireServices(IServiceProvider integrator)
        {
            // A null provider throws instead of returning false. Failures after this point are
            // logged and returned as false.
            if (integrator == null)
            {
                throw new NullReferenceException("Input is null in ReplayLine:AcquireServices");
            }

            try
            {
                _integrator = integrator;
                _locator = new ServiceLocator(integrator);

                ILanguageManager lm = _locator.LocateService(typeof(ILanguageManager)) as ILanguageManager;
                if (lm != null)
                    lm.Advice(this);

                // Must be set before InitializeParameters subscribes, because a "Replay" mode
                // event calls InitReplayFileList, which returns early without it.
                _transceiverManager = integrator.GetService(typeof(ITransceiverManager))
                    as IParameterProviderDN;
                // Again after a ReleaseServices, which stops it.
                _timerProgress.Start();

                InitializeParameters(_locator.LocateService(typeof(IParameterServer)) as IParameterServer);

                // Registering as observer is what lets NotifyActiveSourceChanged reach this
                // control.
                IDataSourceManager iDSM = _locator.LocateService(typeof(IDataSourceManager)) as IDataSourceManager;
                if (iDSM != null)
                    iDSM.AddDataSourceObserver(this);

                return (true);

            }
            catch (Exception ex)
            {
                MsgLog.LogExMessage("ReplayLine: Exception in AcquireServices: ", ex);
                return (false);
            }
        }

        #region ILanguageUser members

        /// <summary>
        /// Only the fields are updated, and no notification is raised. Texts built earlier, such as
        /// the tooltips and FileName, show the new language only when they are next set.
        /// </summary>
        private void LoadTexts()
        {
            _fileName = Properties.Resources.NoReplayFile;
            _singleStep = Properties.Resources.SingleStep;
            _replaySpeed = Properties.Resources.Speed;
            _maximumSpeed = Properties.Resources.MaximumSpeed;
            _totalSize = Properties.Resources.TotalReplaySize;
            _replayFileName = Properties.Resources.ReplayFile;
        }

        public void OnLanguageChanged(object sender, EventArgs e)
        {
            LoadTexts();
        }

        #endregion

        #region IDataSourceObserver Members

        /// <summary>
        /// Moves the same proxies to the new server application. This requires AcquireServices to
        /// have created _parameterSet, and it stores the prefix for later subscriptions.
        /// </summary>
        public void NotifyActiveSourceChanged(string bstrServerApplication)
        {
            _parameterSet.Unsubscribe();
            _serverApplicationPrefix = bstrServerApplication;
            _parameterSet.Subscribe(_serverApplicationPrefix);
        }

        #endregion
    }
}
