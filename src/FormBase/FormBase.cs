/*
 * Gives a WPF window a self-drawn frame built from its own template parts: title-bar dragging and
 * double-click maximize, edge rectangles that start native resizing, caption buttons, and an
 * optional Help/Apply/Cancel/OK footer. A host first calls Initialize with a service provider and
 * state storage, then Activate, which restores position and size, lets the derived form veto, sets
 * the owner and shows the form modally through DisplayForm. When a close is not cancelled,
 * OnClosing writes the geometry back to storage and then releases services. A subscribed
 * brightness parameter drives ScreenCurtainOpacity, which the template can bind to because the
 * window is its own DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Input;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;

namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    /// <summary>
    /// AttachToVisualTree looks each part up by exactly these names; a part that is absent or of
    /// another type comes back null from the cast and is skipped, so renaming a part in the
    /// template silently disables its behaviour.
    /// </summary>
    [TemplatePart(Name = "PART_SEResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "OkButton", Type = typeof(Button))]
    [TemplatePart(Name = "ApplyButton", Type = typeof(Button))]
    [TemplatePart(Name = "BottomGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_SResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_EResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MaximizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_WResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_NWResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_NEResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_SWResizer", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(Grid))]
    [TemplatePart(Name = "HelpButton", Type = typeof(Button))]
    public class FormBase : Window, IForm, IPersistState, INotifyPropertyChanged
    {
        /// <summary>
        /// Topic passed to the help manager when Help is clicked; derived forms can assign their
        /// own topic.
        /// </summary>
        protected string helpID = "wes_environment.html";
         
        /// <summary>
        /// These visibility fields hold the requested state before the template exists and are
        /// copied onto the buttons in AttachToVisualTree; minimize and maximize start collapsed,
        /// close starts visible.
        /// </summary>
        Visibility m_minimizeButtonVisibility = Visibility.Collapsed;
        Visibility m_maximizeButtonVisibility = Visibility.Collapsed;

        #region constructor

        /// <summary>
        /// Overriding the default style key makes WPF look up the implicit style keyed by FormBase,
        /// which must supply the template holding the named parts; otherwise the plain Window style
        /// is used and no part is found.
        /// </summary>
        static FormBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormBase), new FrameworkPropertyMetadata(typeof(FormBase)));
        }


        #endregion

   

        #region FormBrightness
        /// <summary>
        /// Bound to "WindowManager/ScreenBrightness" in Initialize; its change events feed
        /// ScreenCurtainOpacity.
        /// </summary>
        DoubleParameterProxy formBrightness = new DoubleParameterProxy();
        /// <summary>
        /// The default of 35 is replaced in OnApplyTemplate; the setter raises PropertyChanged so
        /// template bindings pick up the new height.
        /// </summary>
        double titleHeight = 35;
        public double TitleHeight
        {
            get { return titleHeight; }
            set
            {
                titleHeight = value;
                Notify("TitleHeight");
            }
        }
        /// <summary>
        /// Stays 0 until the first brightness value arrives through
        /// formBrightness_ValueChangeEvent.
        /// </summary>
        double screenCurtainOpacity;

        public double ScreenCurtainOpacity
        {
            get { return screenCurtainOpacity; }
            set 
            {
                screenCurtainOpacity = value;
                Notify("ScreenCurtainOpacity");
            }
        }


        #endregion

        #region Dll import
        /// <summary>
        /// DragSize adds this value to SC_SIZE to build the WM_SYSCOMMAND wParam, e.g. SouthEast 8
        /// gives 0xF008, so each value decides which edge or corner the system sizing grabs.
        /// </summary>
        public enum SizingAction
        {
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Variables

        /// <summary>
        /// Created in OnApplyTemplate; the resize handlers read its Handle at click time, when the
        /// window handle exists.
        /// </summary>
        WindowInteropHelper _interopHelper = null;

        #region Helpmanagement

        /// <summary>
        /// Fetched in Initialize; null when the provider has no IHelpMgr, in which case Help clicks
        /// do nothing.
        /// </summary>
        protected IHelpMgr helpManager = null;

        #endregion
        private Button closeButton = null;
        private Button minimizeButton = null;
        private Button normalizeMaximizeButton = null;
        private Visibility m_closeButtonVisibility = Visibility.Visible;
        private Button helpButton = null;
        private Button applyButton = null;
        private Button cancelButton = null;
        private Button okButton = null;
        /// <summary>
        /// Created in OnApplyTemplate from the button fields; the maximize builder holds two icon
        /// sets that ToggleMaximize switches between.
        /// </summary>
        private ButtonBuilder helpButtonBuilder;
        private ButtonBuilder closeButtonBuilder;
        private ButtonBuilder minimizeButtonBuilder;
        private ButtonBuilder normalizeMaximizeButtonBuilder;

        private Visibility m_helpButtonVisibility = Visibility.Collapsed;
        private Visibility m_applyButtonVisibility = Visibility.Collapsed;
        private Visibility m_cancelButtonVisibility = Visibility.Collapsed;
        private Visibility m_okButtonVisibility = Visibility.Collapsed;



        /// <summary>
        /// Value passed to Activate, forwarded to NotifyActivating.
        /// </summary>
        protected int activationMode = 0;
        /// <summary>
        /// Set in Initialize; integrator, parameterServer and storage are cleared when the form
        /// closes, while serviceProvider is kept.
        /// </summary>
        protected IComponentIntegrator integrator = null;
        protected IParameterServerDN parameterServer = null;
        protected IServiceProvider serviceProvider = null;
        protected IHierarchicalParameterStg storage = null;
        

        #endregion
        /// <summary>
        /// Parts are attached before the builders are created so the builders receive the button
        /// fields already looked up (or null where a part is missing).
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _interopHelper = new WindowInteropHelper(this);

            AttachToVisualTree();

            // Before the builders below, which take their size from the title height.
            TitleHeight = WpfScreenMeasure.Dimension(0.03);
            helpButtonBuilder = new ButtonBuilder(serviceProvider, helpButton, titleHeight, "FormIconHelpNormal", "FormIconHelpDisabled");
            closeButtonBuilder = new ButtonBuilder(serviceProvider, closeButton, titleHeight, "FormIconCloseNormal", "FormIconCloseDisabled");
            minimizeButtonBuilder = new ButtonBuilder(serviceProvider, minimizeButton, titleHeight, "FormIconMinimizeNormal", "FormIconMinimizeDisabled");
            normalizeMaximizeButtonBuilder = new ButtonBuilder(serviceProvider, normalizeMaximizeButton, TitleHeight,
              new IconSet("maximize", "FormIconMaximizeNormal", "FormIconMaximizeDisabled"),
              new IconSet("normalize", "FormIconNormalizeNormal", "FormIconNormalizeDisabled"));
            // Template bindings to TitleHeight and ScreenCurtainOpacity resolve against the window
            // itself; the caption and help buttons were given a local null DataContext earlier, so
            // they do not inherit this one.
            this.DataContext = this;

        }

        /// <summary>
        /// Runs on each template application: looks up every part, applies the stored visibility,
        /// and hooks the click or mouse handlers.
        /// </summary>
        private void AttachToVisualTree()
        {

            closeButton = GetChildControl("PART_CloseButton") as Button;
            if (closeButton != null)
            {
                // A local null value overrides inheritance, so this button keeps no DataContext
                // after the window sets its own.
                closeButton.DataContext = null;
                closeButton.Visibility = m_closeButtonVisibility;

                closeButton.Click += new RoutedEventHandler(OnCloseButtonClick);
            }
            minimizeButton = GetChildControl("PART_MinimizeButton") as Button;

            if (minimizeButton != null)
            {
                minimizeButton.DataContext = null;
                minimizeButton.Visibility = m_minimizeButtonVisibility;

                minimizeButton.Click += new RoutedEventHandler(OnMinimizeButtonClick);
            }

            normalizeMaximizeButton = GetChildControl("PART_MaximizeButton") as Button;

            if (normalizeMaximizeButton != null)
            {
                normalizeMaximizeButton.DataContext = null;
                normalizeMaximizeButton.Visibility = m_maximizeButtonVisibility;

                normalizeMaximizeButton.Click += new RoutedEventHandler(OnMaximizeButtonClick);
            }

            // With NoResize the edge rectangles get no handler, so pressing them starts no sizing.
            if (ResizeMode != ResizeMode.NoResize)
            {
                Rectangle sizeSouthRect = GetChildControl("PART_SResizer") as Rectangle;
                if (sizeSouthRect != null)
                {
                    sizeSouthRect.MouseDown += new MouseButtonEventHandler(OnSizeSouth);
                }

                Rectangle sizeNorthRect = GetChildControl("PART_NResizer") as Rectangle;
                if (sizeNorthRect != null)
                {
                    sizeNorthRect.MouseDown += new MouseButtonEventHandler(OnSizeNorth);
                }

                Rectangle sizeEastRect = GetChildControl("PART_EResizer") as Rectangle;
                if (sizeEastRect != null)
                {
                    sizeEastRect.MouseDown += new MouseButtonEventHandler(OnSizeEast);
                }

                Rectangle sizeWestRect = GetChildControl("PART_WResizer") as Rectangle;
                if (sizeWestRect != null)
                {
                    sizeWestRect.MouseDown += new MouseButtonEventHandler(OnSizeWest);
                }

                Rectangle sizeSouthEastRect = GetChildControl("PART_SEResizer") as Rectangle;
                if (sizeSouthEastRect != null)
                {
                    sizeSouthEastRect.MouseDown += new MouseButtonEventHandler(OnSizeSouthEast);
                }

                Rectangle sizeSouthWestRect = GetChildControl("PART_SWResizer") as Rectangle;
                if (sizeSouthWestRect != null)
                {
                    sizeSouthWestRect.MouseDown += new MouseButtonEventHandler(OnSizeSouthWest);
                }

                Rectangle sizeNorthEastRect = GetChildControl("PART_NEResizer") as Rectangle;
                if (sizeNorthEastRect != null)
                {
                    sizeNorthEastRect.MouseDown += new MouseButtonEventHandler(OnSizeNorthEast);
                }

                Rectangle sizeNorthWestRect = GetChildControl("PART_NWResizer") as Rectangle;
                if (sizeNorthWestRect != null)
                {
                    sizeNorthWestRect.MouseDown += new MouseButtonEventHandler(OnSizeNorthWest);
                }
            }

            Grid titleBar = GetChildControl("PART_TitleBar") as Grid;

            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(OnTitleBarMouseDown);
            }

            helpButton = GetChildControl("HelpButton") as Button;

            if (helpButton != null)
            {
                helpButton.DataContext = null;
                helpButton.Visibility = m_helpButtonVisibility;

                helpButton.Click += new RoutedEventHandler(helpButton_Click);
            }

            applyButton = GetChildControl("ApplyButton") as Button;
            if (applyButton != null)
            {
                applyButton.Visibility = m_applyButtonVisibility;
                applyButton.Click += new RoutedEventHandler(applyButton_Click);
            }

            cancelButton = GetChildControl("CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Visibility = m_cancelButtonVisibility;
                cancelButton.Click += new RoutedEventHandler(this.cancelButton_Click);
            }

            okButton = GetChildControl("OkButton") as Button;
            if (okButton != null)
            {
                okButton.Visibility = m_okButtonVisibility;
                okButton.Click += new RoutedEventHandler(okButton_Click);
            }

            // Must run after Apply, Cancel and OK have been looked up, because it reads their
            // Visibility.
            CheckForBottomLineVisibility();

        }

        /// <summary>
        /// Shows BottomGrid unless all three footer buttons are Collapsed; Hidden counts as not
        /// collapsed, so a Hidden button keeps the footer visible. Also re-run by each footer
        /// visibility setter.
        /// </summary>
        private void CheckForBottomLineVisibility()
        {
            Grid bottomGrid = GetChildControl("BottomGrid") as Grid;
            if (bottomGrid == null) return;

            if (System.Windows.Visibility.Collapsed == applyButton.Visibility &&
                System.Windows.Visibility.Collapsed == cancelButton.Visibility &&
                System.Windows.Visibility.Collapsed == okButton.Visibility)
            {
                bottomGrid.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            bottomGrid.Visibility = System.Windows.Visibility.Visible;
        }

        #region buttonproperty
        /// <summary>
        /// The field is always updated, and the button too when it exists; a value set before the
        /// template is applied is therefore kept and applied later by AttachToVisualTree.
        /// </summary>
        private void SetVisibility(ref Button button, ref Visibility buttonVisibility, Visibility value)
        {
            buttonVisibility = value;
            if (button != null)
            {
                button.Visibility = buttonVisibility;
            }
        }

        /// <summary>
        /// Once the button exists its live Visibility wins and is copied back into the field, so
        /// changes made directly on the button are reported here.
        /// </summary>
        private Visibility GetVisibility(Button button, ref Visibility buttonVisibility)
        {
            if (button != null)
            {
                buttonVisibility = button.Visibility;
            }
            return buttonVisibility;
        }

        public Visibility CloseButtonVisibility
        {
            get
            {
                return GetVisibility(closeButton, ref m_closeButtonVisibility);
            }
            set
            {
                SetVisibility(ref closeButton, ref m_closeButtonVisibility, value);
            }
        }

        public Visibility MinimizeButtonVisibility
        {
            get
            {
                return GetVisibility(minimizeButton, ref m_minimizeButtonVisibility);
            }
            set
            {
                SetVisibility(ref minimizeButton, ref m_minimizeButtonVisibility, value);
            }
        }

        public Visibility MaximizeButtonVisibility
        {
            get
            {
                return GetVisibility(normalizeMaximizeButton, ref m_maximizeButtonVisibility);
            }
            set
            {
                SetVisibility(ref normalizeMaximizeButton, ref m_maximizeButtonVisibility, value);
            }
        }

        public Visibility HelpButtonVisibility
        {
            get
            {
                return GetVisibility(helpButton, ref m_helpButtonVisibility);
            }
            set
            {
                SetVisibility(ref helpButton, ref m_helpButtonVisibility, value);
            }
        }

        /// <summary>
        /// The footer setters below re-evaluate BottomGrid after changing a button.
        /// </summary>
        public Visibility ApplyButtonVisibility
        {
            get
            {
                return GetVisibility(applyButton, ref m_applyButtonVisibility);
            }
            set
            {
                SetVisibility(ref applyButton, ref m_applyButtonVisibility, value);
                CheckForBottomLineVisibility();
            }
        }

        public Visibility CancelButtonVisibility
        {
            get
            {
                return GetVisibility(cancelButton, ref m_cancelButtonVisibility);
            }
            set
            {
                SetVisibility(ref cancelButton, ref m_cancelButtonVisibility, value);
                CheckForBottomLineVisibility();
            }
        }

        public Visibility OkButtonVisibility
        {
            get
            {
                return GetVisibility(okButton, ref m_okButtonVisibility);
            }
            set
            {
                SetVisibility(ref okButton, ref m_okButtonVisibility, value);
                CheckForBottomLineVisibility();
            }
        }
        #endregion
        /// <summary>
        /// Opens topic helpID for this window.
        /// </summary>
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            if (null != helpManager)
            {
                helpManager.ShowHelp(this, helpID);
            }
        }
        /// <summary>
        /// The result of AcceptChanges is ignored; Apply never closes the form.
        /// </summary>
        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges();
        }

        /// <summary>
        /// Close goes through OnClosing, so a cancelled-by-button form still saves its state.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closes only when AcceptChanges returns false; with the base implementation returning
        /// false, OK always closes, while a true result keeps the form open.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (AcceptChanges()) return;

            this.Close();
        }

        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            ToggleMaximize();
        }

        /// <summary>
        /// Any state other than Maximized, including Minimized, becomes Maximized; the icon set
        /// then matches the new state, "normalize" when maximized and "maximize" when normal. Needs
        /// normalizeMaximizeButtonBuilder from OnApplyTemplate.
        /// </summary>
        private void ToggleMaximize()
        {
            WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
            switch (WindowState)
            {
                case WindowState.Maximized:
                    normalizeMaximizeButtonBuilder.SelectIconSet("normalize");
                    break;
                case WindowState.Normal:
                    normalizeMaximizeButtonBuilder.SelectIconSet("maximize");
                    break;
            }
        }

        /// <summary>
        /// On a resizable form a double click toggles maximize instead of dragging; otherwise every
        /// press, double clicks included, starts DragMove, which is valid here because this handler
        /// only fires on a left-button press.
        /// </summary>
        private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ResizeMode != ResizeMode.NoResize)
            {
                if (e.ClickCount == 2)
                {
                    ToggleMaximize();
                    return;
                }
            }
            this.DragMove();

        }

        /// <summary>
        /// Each edge and corner handler differs only in the direction it passes to DragSize.
        /// </summary>
        private void OnSizeSouth(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.South);
        }

        private void OnSizeNorth(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.North);
        }

        private void OnSizeEast(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.East);
        }

        private void OnSizeWest(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.West);
        }

        private void OnSizeNorthWest(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.NorthWest);
        }

        private void OnSizeNorthEast(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.NorthEast);
        }

        private void OnSizeSouthEast(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.SouthEast);
        }

        private void OnSizeSouthWest(object sender, MouseButtonEventArgs e)
        {
            DragSize(_interopHelper.Handle, SizingAction.SouthWest);
        }

        /// <summary>
        /// Acts only while the left button is still down, e.g. North (3) sends wParam 0xF003; the
        /// second message, 0x202, is sent to the same window after the first SendMessage returns.
        /// </summary>
        private void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                SendMessage(handle, WM_SYSCOMMAND,
                    (IntPtr)(SC_SIZE + (int)sizingAction), IntPtr.Zero);
                SendMessage(handle, 0x202, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// GetTemplateChild returns null when the name is not in the applied template.
        /// </summary>
        private DependencyObject GetChildControl(string ctrlName)
        {
            return this.GetTemplateChild(ctrlName);
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        #region virtual method

        /// <summary>
        /// The derived ReleaseServices runs first, while the fields are still set, so it can still
        /// use them; the base references are cleared afterwards.
        /// </summary>
        private void InternalReleaseServices()
        {
            ReleaseServices();
            integrator = null;
            parameterServer = null;
            storage = null;
            helpManager = null;
        }
  
        /// <summary>
        /// Called at the end of Initialize after the base services and brightness subscription are
        /// set up, with otherObjects as parameters; anything it throws is swallowed by Initialize.
        /// </summary>
        protected virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
            // The derived should implement the logic 
            // that try to acquire services which are 
            // required in the derived form
        }

        /// <summary>
        /// Called only from a close that was not cancelled, before the base service fields are
        /// cleared.
        /// </summary>
        protected virtual void ReleaseServices()
        {
            // The derived should implement the logic 
            // that release acquired services.
        }

        /// <summary>
        /// This method call by the base as Apply button 
        /// was pressed. The derive can implement the logic
        /// to check/accept the change from user, and the 
        /// return value indicates if the form can be closing 
        /// after change acceptance, 
        /// if return false then the form will be closed or 
        /// you should keep the form not be close/hide.
        /// </summary>
        /// <returns></returns>
        protected virtual bool AcceptChanges()
        {
            return false;
        }

        /// <summary>
        /// Returning false makes Activate return 2 without showing the form.
        /// </summary>
        protected virtual bool NotifyActivating(int mode)
        {
            //the base always accept the activation 
            return true;
        }

        /// <summary>
        /// Shows the form modally: 0 when DialogResult is true, 2 when it is false or null, for
        /// example when the window is closed with the close button.
        /// </summary>
        protected virtual UInt32 DisplayForm()
        {
            if (ShowDialog() != true)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region IFormCOM Members

        /// <summary>
        /// Services come from the provider through "as" casts, so an absent service leaves its
        /// field null. parameterServer must be fetched before the ParameterProxySet is built on it.
        /// Any exception ends the sequence silently: with a null provider the first GetService
        /// throws, so nothing after it, including AcquireServices, runs.
        /// </summary>
        public void Initialize(IServiceProvider serviceProvider, IHierarchicalParameterStg storage, object[] otherObjects)
        {
            try
            {
                this.serviceProvider = serviceProvider;
                this.storage = storage;
                helpManager = serviceProvider.GetService(typeof(IHelpMgr)) as IHelpMgr;
                parameterServer = serviceProvider.GetService(typeof(IParameterServerDN)) as IParameterServerDN;
                integrator = serviceProvider.GetService(typeof(IComponentIntegrator)) as IComponentIntegrator;

                ParameterProxySet parameterSet = new ParameterProxySet(parameterServer);
                // The handler is attached before Subscribe, so a value delivered by the
                // subscription reaches ScreenCurtainOpacity.
                parameterSet.Add(formBrightness.Initialize("WindowManager/ScreenBrightness"));
                formBrightness.ValueChangeEvent += formBrightness_ValueChangeEvent;
                parameterSet.Subscribe("Local");

                AcquireServices(serviceProvider, otherObjects);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// State is loaded before NotifyActivating so the derived form sees the restored position
        /// and size. Any exception falls through to return 2, the code of a form not closed with a
        /// true result.
        /// </summary>
        public UInt32 Activate(int lModeless)
        {
            try
            {
                activationMode = lModeless;
                if (null != storage)
                {
                    LoadState(storage, false, null);
                }

                // call virtual method to give the derived 
                // a chance to cancel the activation.
                if (!NotifyActivating(activationMode))
                {
                    return 2; //a placeholder to indicate the derived canceled the activation 
                }
                //if the mainwindow is loaded then set owner to mainwindow
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                {   
                    this.Owner = Application.Current.MainWindow;
                }

                return DisplayForm();
            }
            catch (Exception)
            {
            }

            return 2;
        }

        /// <summary>
        /// base.OnClosing raises Closing first, so a close that a handler cancels keeps the state
        /// and the services. State must be saved before InternalReleaseServices, because that call
        /// clears storage and nothing would be written afterwards.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                if (null != storage)
                {
                    SaveState(storage, false, null);
                }
                // release internal referenced binary_server as last as possible 
                InternalReleaseServices();
            }
        }

        #endregion

        #region IPersistState Members

        /// <summary>
        /// Acts only when the context is an IParamStg; current Left and Top are the defaults, so
        /// missing keys leave them unchanged, and sizes are read only for resizable forms. An
        /// exception stops the load midway, e.g. if reading Width throws, Left, Top and Height are
        /// already applied.
        /// </summary>
        public void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
        {
            try
            {
                IParamStg pp = pUnkStateContext as IParamStg;
                if (pp != null)
                {

                    Left = pp.GetDoubleValue("Left", Left);
                    Top = pp.GetDoubleValue("Top", Top);
                    if (ResizeMode != ResizeMode.NoResize)//same comment as in SaveState.
                    {
                        Height = GetSizeValue(pp, "Height", Height);
                        Width = GetSizeValue(pp, "Width", Width);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A negative stored value becomes NaN, which WPF treats as automatic size, e.g. a stored
        /// Height of -1 lets the form size to its content.
        /// </summary>
        private double GetSizeValue(IParamStg pp, string name, double defaultValue)
        {
            // Note! we ignore size that is less that 0
            double value = pp.GetDoubleValue(name, defaultValue);
            return (value >= 0 ? value : double.NaN);
        }

        /// <summary>
        /// ActualHeight and ActualWidth are written instead of Height and Width because those may
        /// be NaN while the rendered size is always a number; exceptions are swallowed, so a failed
        /// write can leave the storage partly updated.
        /// </summary>
        public void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
        {
            try
            {
                IParamStg pp = pUnkStateContext as IParamStg;
                if (pp != null)
                {
                        pp.SetDoubleValue("Left", Left);
                        pp.SetDoubleValue("Top", Top);
                    if (ResizeMode != ResizeMode.NoResize) //Avoid writing sizes for forms not resizeable.
                    {
                        pp.SetDoubleValue("Height", ActualHeight);
                        pp.SetDoubleValue("Width", ActualWidth);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises PropertyChanged for the given name when a handler is attached; the template
        /// bindings on TitleHeight and ScreenCurtainOpacity depend on it.
        /// </summary>
        protected void Notify(string propName)
        {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void formBrightness_ValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.Parameterreset)
                return;

            ScreenCurtainOpacity = ScreenBrightness.ConvertBrightnessToCurtainOpacity(Convert.ToDouble(args.parameterValue));
        }
        #endregion
    }
}
