/*
 * View model for a dialog with OK, Apply and Cancel buttons. It exposes each button's caption,
 * cursor, visibility, enabled and default flags, plus the window's position and size, and most
 * setters raise PropertyChanged so a view can bind to them. The host calls
 * Initialize(serviceProvider, storage, otherObjects) first, which stores the services and storage,
 * builds the parameter proxy set and opacity helper, and then runs the virtual hooks
 * AcquireServices and InitializeParameters. Activate restores the saved placement and asks
 * NotifyActivating, and Close saves the placement and releases services. Apply, OK and Cancel call
 * the virtual AcceptChanges where relevant and raise OnApply, OnOk, OnCancel and OnClose, while
 * derived forms override the protected hooks.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.ScreenManagement.WindowManager.CommandUtilities;
using Lornevia.ScreenManagement.WindowManager.Properties;

namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    public class FormBaseViewModel : IFormBaseViewModel, IPersistState, System.ComponentModel.INotifyPropertyChanged, IScreenOpacity
    {
        #region Commands

        /// <summary>
        /// Created in the private Initialize, which both constructors call, so the three command
        /// models are set once construction finishes.
        /// </summary>
        private CommandModel _cancelCommand;
        public CommandModel CancelCommandModel
        {
            get
            {
                return _cancelCommand;
            }
        }

        private CommandModel _applyCommand;
        public CommandModel ApplyCommandModel
        {
            get
            {
                return _applyCommand;
            }
        }

        private CommandModel _okCommand;
        public CommandModel OkCommandModel
        {
            get
            {
                return _okCommand;
            }
        }

        /// <summary>
        /// Both constructors set this to "Local"; FindServer replaces it with the active remote
        /// data source's unique name when one is found.
        /// </summary>
        public string ServerApplicationPrefix
        {
            get;
            set;
        }

        #endregion

        public event EventHandler OnApply;
        public event EventHandler OnOk;
        public event EventHandler OnCancel;
        public event EventHandler OnClose;

        #region DisplayControllProperties
        /// <summary>
        /// Help topic that Help passes to the help manager; derived forms can assign their own id.
        /// </summary>
        protected string HelpId = "wes_environment.html";
        private double _screenCurtainOpacity;
        private Cursor _okButtonCursor = Cursors.Arrow;
        private Cursor _cancelButtonCursor = Cursors.Arrow;
        private Cursor _applyButtonCursor = Cursors.Arrow;
        /// <summary>
        /// Cursor swapped onto the Apply or OK button while AcceptChanges and the handlers run; the
        /// private Initialize assigns OurCursors.Arrow afterward, replacing this initial value in
        /// both constructors.
        /// </summary>
        private Cursor _acceptCursor = Cursors.Wait;

        /// <summary>
        /// These start at the enum's default value, Visible, so all three buttons show unless a
        /// form hides them.
        /// </summary>
        private Visibility _okButtonVisibility;
        private Visibility _applyButtonVisibility;
        private Visibility _cancelButtonVisibility;

        private string _okButtonName = Resources.OKButtonName;
        private string _applyButtonName = Resources.ApplyButtonName;
        private string _cancelButtonName = Resources.CancelButtonName;

        /// <summary>
        /// Apply starts disabled while OK and Cancel start enabled; Apply also resets this flag
        /// from AcceptChanges' result on each apply.
        /// </summary>
        private bool _applyIsEnabled;
        private bool _okIsEnabled = true;
        private bool _cancelIsEnabled = true;

        private bool _applyIsDefault;
        private bool _okIsDefault;
        private bool _cancelIsDefault;

        /// <summary>
        /// The window sizes to its content until LoadState restores both a saved width and a saved
        /// height, which switches this to Manual.
        /// </summary>
        private SizeToContent _sizeToContent = SizeToContent.WidthAndHeight;
        private double _left;
        private double _top;

        /// <summary>
        /// NaN means no explicit size; GetSizeValue also maps negative stored sizes to NaN so they
        /// count as no size.
        /// </summary>
        private double _formWidth = double.NaN;
        private double _formHeight = double.NaN;

        protected ScreenOpacity ScreenOpacity;

        private ResizeMode _resizeMode;

        /// <summary>
        /// Here ScreenOpacity stays null and is created later by Initialize(serviceProvider, ...);
        /// the start position comes from the current user's saved values.
        /// </summary>
        public FormBaseViewModel()
        {
            ServerApplicationPrefix = "Local";
            Initialize();
            InitialPosition = FormPosition.CurrentUserDefault;
        }

        private void Initialize()
        {
            _cancelCommand = new CancelCommand(this);
            _applyCommand = new ApplyCommand(this);
            _okCommand = new OkCommand(this);

            AcceptCursor = OurCursors.Arrow;
            OkButtonCursor = OurCursors.Arrow;
            CancelButtonCursor = OurCursors.Arrow;
            ApplyButtonCursor = OurCursors.Arrow;
        }

        /// <summary>
        /// Supplies the opacity helper up front, which Initialize(serviceProvider, ...) then keeps
        /// instead of creating one; InitialPosition is not assigned here, so it keeps the
        /// FormPosition default value.
        /// </summary>
        public FormBaseViewModel(ScreenOpacity screenOpacityStub)
        {
            ServerApplicationPrefix = "Local";
            ScreenOpacity = screenOpacityStub;
            Initialize();
        }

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

        /// <summary>
        /// Unlike the other display properties this setter raises no PropertyChanged; the value is
        /// only read by Apply and OK.
        /// </summary>
        public Cursor AcceptCursor
        {
            get { return _acceptCursor; }
            set
            {
                _acceptCursor = value;
            }
        }

        public Cursor ApplyButtonCursor
        {
            get { return _applyButtonCursor;}
            set
            {
                _applyButtonCursor = value;
                Notify("ApplyButtonCursor");
            }
        }

        public Cursor CancelButtonCursor
        {
            get { return _cancelButtonCursor; }
            set
            {
                _cancelButtonCursor = value;
                Notify("CancelButtonCursor");
            }
        }

        public Cursor OkButtonCursor
        {
            get { return _okButtonCursor; }
            set
            {
                _okButtonCursor = value;
                Notify("OkButtonCursor");
            }
        }

        public Visibility OkButtonVisibility
        {
            get { return _okButtonVisibility; }
            set
            {
                _okButtonVisibility = value;
                Notify("OkButtonVisibility");
            }
        }

        public Visibility ApplyButtonVisibility
        {
            get { return _applyButtonVisibility; }
            set
            {
                _applyButtonVisibility = value;
                Notify("ApplyButtonVisibility");
            }
        }

        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set
            {
                _cancelButtonVisibility = value;
                Notify("CancelButtonVisibility");
            }
        }

        public string OkButtonName
        {
            get { return _okButtonName; }
            set
            {
                _okButtonName = value;
                Notify("OkButtonName");
            }
        }

        public string ApplyButtonName
        {
            get { return _applyButtonName; }
            set
            {
                _applyButtonName = value;
                Notify("ApplyButtonName");
            }
        }

        public string CancelButtonName
        {
            get { return _cancelButtonName; }
            set
            {
                _cancelButtonName = value;
                Notify("CancelButtonName");
            }
        }
        public bool ApplyIsEnabled
        {
            get { return _applyIsEnabled; }
            set
            {
                _applyIsEnabled = value;
                Notify("ApplyIsEnabled");
            }
        }

        public bool OkIsEnabled
        {
            get { return _okIsEnabled; }
            set
            {
                _okIsEnabled = value;
                Notify("OkIsEnabled");
            }
        }

        public bool CancelIsEnabled
        {
            get { return _cancelIsEnabled; }
            set
            {
                _cancelIsEnabled = value;
                Notify("CancelIsEnabled");
            }
        }

        public bool ApplyIsDefault
        {
            get { return _applyIsDefault; }
            set
            {
                _applyIsDefault = value;
                Notify("ApplyIsDefault");
            }
        }

        public bool OkIsDefault
        {
            get { return _okIsDefault; }
            set
            {
                _okIsDefault = value;
                Notify("OkIsDefault");
            }
        }

        public bool CancelIsDefault
        {
            get { return _cancelIsDefault; }
            set
            {
                _cancelIsDefault = value;
                Notify("CancelIsDefault");
            }
        }

        public SizeToContent SizeToContent
        {
            get { return _sizeToContent; }
            set
            {
                _sizeToContent = value;
                Notify("SizeToContent");
            }
        }

        public double FormLeft
        {
            get { return _left; }
            set
            {
                _left = value;
                Notify("FormLeft");
            }
        }

        public double FormTop
        {
            get { return _top; }
            set
            {
                _top = value;
                Notify("FormTop");
            }
        }

        public double FormWidth
        {
            get { return _formWidth; }
            set
            {
                _formWidth = value;
                Notify("FormWidth");
            }
        }

        public double FormHeight
        {
            get { return _formHeight; }
            set
            {
                _formHeight = value;
                Notify("FormHeight");
            }
        }

        public string LaunchInfo { get; set; }
        #endregion

        #region Implementation of IFormBaseViewModel

        public FormPosition InitialPosition { get; set; }

        #region Public Methods and Properties

        /// <summary>
        /// Restores the saved placement before the derived hook decides whether activation
        /// proceeds; an exception from either step is swallowed and reported as false.
        /// </summary>
        public bool Activate(bool modeless)
        {
            try
            {
                if (Storage != null)
                {
                    LoadState(Storage, false, null);
                }
                return NotifyActivating(modeless);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Must run before Activate and Close, which depend on Storage. Any exception skips the
        /// remaining steps silently; for example, a null serviceProvider throws at the first
        /// GetService after Storage is set, so the help manager, parameter set, opacity helper and
        /// both hooks are never set up.
        /// </summary>
        public void Initialize(IServiceProvider serviceProvider, IHierarchicalParameterStg storage, object[] otherObjects)
        {
            try
            {
                ServiceProvider = serviceProvider;
                Storage = storage;

                var statusMsgSink = serviceProvider.GetService(typeof(IStatusMessageSink3)) as IStatusMessageSink3;
                MsgLog.Initialize(statusMsgSink);

                // The `as` casts yield null when a service is missing or of another type, so
                // HelpManager and ParameterServer can be null from here on.
                HelpManager = serviceProvider.GetService(typeof(IHelpMgr)) as IHelpMgr;
                ParameterServer =
                    serviceProvider.GetService(typeof(IParameterServerDN)) as IParameterServerDN;

                ParameterSet = new ParameterProxySet(ParameterServer);

                // Only created when the screenOpacityStub constructor did not already supply one.
                if (ScreenOpacity == null)
                    ScreenOpacity = new ScreenOpacity(serviceProvider, this);

                // The hooks run last, after the base services are in place, so overrides can use
                // HelpManager, ParameterServer and ParameterSet.
                AcquireServices(serviceProvider, otherObjects);
                InitializeParameters();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs ServiceProvider, so it only works after Initialize. The prefix stays unchanged
        /// when no data source manager is found or the active source is not an IRemoteApplication.
        /// </summary>
        protected void FindServer()
        {
            var dataSourceManager = ServiceLocator.LocateService<IDataSourceManager>(ServiceProvider);
            if (dataSourceManager != null)
            {
                var currentApplication = dataSourceManager.ActiveDataSource as IRemoteApplication;
                if (currentApplication != null)
                {
                    ServerApplicationPrefix = currentApplication.UniqueName;
                }
            }
        }

        /// <summary>
        /// The save must come before the release, because InternalReleaseServices clears Storage.
        /// </summary>
        public void Close()
        {
            if (Storage != null)
            {
                SaveState(Storage, false, null);
            }
            InternalReleaseServices();
        }

        public ResizeMode ResizeMode
        {
            get { return _resizeMode; }
            set
            {
                _resizeMode = value;
            }
        }

        /// <summary>
        /// Does nothing when no IHelpMgr service was obtained during Initialize.
        /// </summary>
        public void Help()
        {
            if (HelpManager != null)
                HelpManager.ShowHelp(null, HelpId);
        }

        /// <summary>
        /// The button shows AcceptCursor while changes are accepted and OnApply runs, then gets its
        /// earlier cursor back. Apply stays enabled only when AcceptChanges returns true; the base
        /// version returns false, so Apply is disabled after each apply unless an override returns
        /// true.
        /// </summary>
        public void Apply()
        {
            var previousCursor = ApplyButtonCursor;
            ApplyButtonCursor = AcceptCursor;
            ApplyIsEnabled = AcceptChanges();
            if (OnApply != null)
                OnApply(this, null);
            ApplyButtonCursor = previousCursor;
        }

        /// <summary>
        /// Raises OnCancel and then OnClose; it neither accepts changes nor saves state, which
        /// happens only when Close is called.
        /// </summary>
        public void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel(this, null);
            }
            if (OnClose != null)
            {
                OnClose(this, null);
            }
        }

        /// <summary>
        /// OnOk fires only when AcceptChanges returns false, and the base version always does, so
        /// OnOk is raised each time unless an override returns true. OnClose fires whatever the
        /// result.
        /// </summary>
        public void OK()
        {
            var previousCursor = OkButtonCursor;
            OkButtonCursor = AcceptCursor;
            if (!AcceptChanges() && OnOk != null)
            {
                OnOk(this, null);
            }
            OkButtonCursor = previousCursor;

            if (OnClose != null)
            {
                OnClose(this, null);
            }
        }

        #endregion

        /// <summary>
        /// The derived hook runs first, while ParameterSet and the other references are still set,
        /// and then the base references are cleared; ServiceProvider and ScreenOpacity are left as
        /// they are.
        /// </summary>
        private void InternalReleaseServices()
        {
            ReleaseServices();
            ComponentIntegrator = null;
            ParameterServer = null;
            Storage = null;
            HelpManager = null;
        }

        /// <summary>
        /// The current size is passed as the fallback and any negative result becomes NaN, which
        /// LoadState reads as no saved size; for example a stored -1 gives NaN and a stored 640
        /// gives 640.
        /// </summary>
        private static double GetSizeValue(IParamStg pp, string name, double defaultValue)
        {
            var retVal = pp.GetDoubleValue(name, defaultValue);
            return retVal >= 0.0 ? retVal : double.NaN;
        }
        #region Protected Methods and Properties

        protected IHelpMgr HelpManager;
        protected IComponentIntegrator ComponentIntegrator;
        protected IServiceProvider ServiceProvider;
        protected IHierarchicalParameterStg Storage;
        protected IParameterServerDN ParameterServer;
        protected ParameterProxySet ParameterSet;

        /// <summary>
        /// Empty hook; parameters is the otherObjects array given to Initialize.
        /// </summary>
        protected virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {

        }

        /// <summary>
        /// Unsubscribes and terminates the proxy set, then nulls it so a second call does nothing.
        /// </summary>
        protected virtual void ReleaseServices()
        {
            if (ParameterSet != null && ParameterSet.Parameters != null)
            {
                ParameterSet.Unsubscribe();
                ParameterSet.Terminate();
                ParameterSet = null;
            }
        }

        /// <summary>
        /// The base version pushes pending parameter changes and returns false; the return value
        /// sets Apply's enabled state and decides whether OK raises OnOk.
        /// </summary>
        protected virtual bool AcceptChanges()
        {
            if (ParameterSet != null && ParameterSet.Parameters != null)
            {
                ParameterSet.AcceptChanges();
            }
            return false;
        }

        /// <summary>
        /// The base version allows activation; an override that returns false makes Activate return
        /// false.
        /// </summary>
        protected virtual bool NotifyActivating(bool modeless)
        {
            return true;
        }

        protected virtual void InitializeParameters()
        {
        }

        #endregion

        /// <summary>
        /// Called from Activate with Storage. Only an IParamStg context is read, and any other
        /// object leaves the placement untouched; exceptions are swallowed, so a failing store
        /// keeps the current values.
        /// </summary>
        public virtual void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
        {
            try
            {
                var csParams = pUnkStateContext as IParamStg;
                if (csParams != null)
                {
                    switch (InitialPosition)
                    {
                        case FormPosition.CurrentUserDefault:
                            // The saved position, falling back to the current value, is clamped
                            // against the extent given by WpfScreenMeasure.Width(1) or Height(1).
                            FormLeft = GetPositionInsideWindow(csParams.GetDoubleValue("Left", FormLeft), WpfScreenMeasure.Width(1));
                            FormTop = GetPositionInsideWindow(csParams.GetDoubleValue("Top", FormTop), WpfScreenMeasure.Height(1));
                            break;
                        case FormPosition.CenterScreenOverrideSaved:
                            var l = csParams.GetDoubleValue("Left", 0);
                            var t = csParams.GetDoubleValue("Top", 0);
                            // A saved position of exactly (0, 0) counts as nothing saved, and the
                            // form is centered instead; for example a width of 1920 and a
                            // FormWidth of 400 give FormLeft (1920 - 400) / 2 = 760.
                            if (l == 0 && t == 0)
                            {
                                FormLeft = (WpfScreenMeasure.Width(1) - _formWidth) / 2;
                                FormTop = (WpfScreenMeasure.Height(1) - _formHeight) / 2;
                            }
                            else
                            {
                                FormLeft = GetPositionInsideWindow(csParams.GetDoubleValue("Left", FormLeft), WpfScreenMeasure.Width(1));
                                FormTop = GetPositionInsideWindow(csParams.GetDoubleValue("Top", FormTop), WpfScreenMeasure.Height(1));
                            }
                            break;
                        case FormPosition.NullPos:
                            // Always centered, and saved coordinates are ignored.
                            FormLeft = (WpfScreenMeasure.Width(1) - _formWidth) / 2;
                            FormTop = (WpfScreenMeasure.Height(1) - _formHeight) / 2;
                            break;
                        case FormPosition.WindowsDefault:
                            // The position properties keep their current values.
                            break;
                    }

                    // Size is only restored for resizable forms, which matches SaveState writing
                    // the size only in that case.
                    if (ResizeMode != ResizeMode.NoResize)
                    {
                        var newHeight = GetSizeValue(csParams, "Height", FormHeight);
                        var newWidth = GetSizeValue(csParams, "Width", FormWidth);

                        // Both dimensions must be valid; if either is missing or negative, content
                        // sizing stays in effect and neither is applied.
                        if (!double.IsNaN(newHeight) && !double.IsNaN(newWidth))
                        {
                            SizeToContent = SizeToContent.Manual;
                            FormWidth = newWidth;
                            FormHeight = newHeight;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Negative positions become 0, and positions past the limit become limit minus 100; for
        /// example pos 2500 with max 1920 gives 1820, while pos exactly 1920 is kept.
        /// </summary>
        private static double GetPositionInsideWindow(double pos, double maxPos)
        {
            if (pos < 0)
                return 0;
            return pos > maxPos ? maxPos - 100 : pos;
        }

        /// <summary>
        /// Called from Close before services are released. The position is written for every
        /// IParamStg context, and the size only when the form is resizable, matching what LoadState
        /// reads back.
        /// </summary>
        public virtual void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
        {
            try
            {
                var csParams = pUnkStateContext as IParamStg;
                if (csParams != null)
                {
                    csParams.SetDoubleValue("Left", FormLeft);
                    csParams.SetDoubleValue("Top", FormTop);
                    if (ResizeMode != ResizeMode.NoResize)
                    {
                        csParams.SetDoubleValue("Height", FormHeight);
                        csParams.SetDoubleValue("Width", FormWidth);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region NotifyPropertyChanged Implementation...

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The names are passed as literal strings and must match the property names exactly, or
        /// bound views will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
