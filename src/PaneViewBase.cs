/*
 * Provides a WPF pane control that sits inside a parent Panel at a top-left Margin. The user can
 * drag it by its header grid, resize it with a thumb, and close, rearrange or configure it through
 * template buttons. OnApplyTemplate wires the template parts and the parent panel's size events.
 * The mouse and thumb handlers keep the pane inside the panel and mark it Free, while the
 * rearrange button marks it Docked and restores DefaultSize. Layout decisions are left to the
 * owner through the four pane events. Position and size go to and from a ParamStg through the
 * IPersistState methods, with virtual hooks for derived panes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Logging = Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.ScreenManagement.WindowManager
{
    /// <summary>
    /// OnApplyTemplate looks up each of these names, and a part that is missing, or not of the type
    /// the code casts to, gets no event handlers wired.
    /// </summary>
    [TemplatePart(Name = "CloseButton", Type = typeof(Button))]
    [TemplatePart(Name = "ConfigureButton", Type = typeof(Button))]
    [TemplatePart(Name = "Title", Type = typeof(TextBlock))]
    [TemplatePart(Name = "Thumb", Type = typeof(Grid))]
    [TemplatePart(Name = "ReArrangeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PaneViewGrid", Type = typeof(Grid))]

    public class PaneViewBase : UserControl, INotifyPropertyChanged, IDisposable, IPersistStateDN
    {
        /// <summary>
        /// Each delegate receives the pane itself, so one owner handler can serve many panes.
        /// </summary>
        public delegate void SetTopmost(PaneViewBase pane);
        public delegate void ClosePane(PaneViewBase pane);
        public delegate void ReArrangePane(PaneViewBase pane);
        public delegate void ConfigurePane(PaneViewBase pane);

        /// <summary>
        /// These are the result codes written to the out parameter of LoadState_r and SaveState_r,
        /// while PersistFirstCall is a bit tested against persistStateFlag.
        /// </summary>
        private const int PersistStateOk = 0;
        private const int PersistStateNotFound = -2;
        private const int PersistSectionReadFailed = -3;
        private const int PersistSectionWriteFailed = -3;
        private const int PersistFirstCall = 1;

        public event SetTopmost OnSetTopmost;
        public event ClosePane OnClosePane;
        public event ReArrangePane OnReArrangePane;
        public event ConfigurePane OnConfigurePane;

        /// <summary>
        /// This is null when the parameterless constructor is used, and it is handed as is to every
        /// ButtonBuilder in OnApplyTemplate.
        /// </summary>
        IServiceProvider serviceProvider = null;
        Lornevia.CommonAndInterfaces.Utility.ButtonBuilder closeButtonBuilder;
        Lornevia.CommonAndInterfaces.Utility.ButtonBuilder reArrangeButtonBuilder;
        Lornevia.CommonAndInterfaces.Utility.ButtonBuilder configureButtonBuilder;
       
        Grid paneViewGrid;
        bool isDragging = false;
        Panel panel;
        /// <summary>
        /// This is the mouse offset inside the pane at press time, subtracted on every move so the
        /// grab point stays under the cursor.
        /// </summary>
        Point pointRelativePane;
        /// <summary>
        /// Holds a title assigned before the template exists, which OnApplyTemplate then copies
        /// into the Title TextBlock.
        /// </summary>
        string startTitle = "";

        public PaneViewBase(IServiceProvider serviceProvider)
        {
            InitializeConstructor(serviceProvider);
        }

        private void InitializeConstructor(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            // Going through the PaneState property also applies DefaultSize, so a new pane starts
            // at 220 by 120.
            PaneState = PaneState.Docked;
        }

        public PaneViewBase()
        {
            InitializeConstructor(null);
        }

        public bool BottomAsSource { get; set; }

        public string Title
        {
            set
            {
                if (title != null)
                {
                    title.Text = value;
                }
                startTitle = value;
            }
            get
            {
                // Before the template is applied this returns an empty string even if a title was
                // set, because the text is only held in startTitle until then.
                return title != null ? title.Text : "";
            }
        }
        TextBlock title;
        Point position = new Point(0, 0);
        /// <summary>
        /// LoadState_r sets this right after restoring Position, so the next Position assignment is
        /// ignored and only clears the flag.
        /// </summary>
        bool loaded = false;
        Size defaultSize = new Size(220, 120);
        Visibility configureButtonVisibility = Visibility.Collapsed;
        public Point Position
        {
            set
            {
                // Example: after a state load, the first drag move only resets loaded, and the
                // pane starts following the mouse on the second move. Margin mirrors the position
                // with zero right and bottom.
                if (!loaded)
                {
                    position = value;
                    Margin = new Thickness(position.X, position.Y, 0, 0);
                }
                else
                {
                    loaded = false;
                }
            }
            get
            {
                return position;
            }
        }

        public Size DefaultSize
        {
            get
            {
                return defaultSize;
            }
            set
            {
                defaultSize = value;
                ApplyDefaultSize();
            }
        }

        private PaneState paneState;
        public PaneState PaneState
        {
            get
            {
                return paneState;
            }
            set
            {
                paneState = value;
                ApplyDefaultSize();
            }
        }

        /// <summary>
        /// Only a Docked pane is resized, so changing DefaultSize on a Free pane shows no effect
        /// until it is docked again.
        /// </summary>
        private void ApplyDefaultSize()
        {
            if ( PaneState == PaneState.Docked)
            {
                Height = DefaultSize.Height;
                Width = DefaultSize.Width;
            }
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button closeButton = GetChildControl("CloseButton") as Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(closeButton_Click);
            }

            Button reArrangeButton = GetChildControl("ReArrangeButton") as Button;
            if (reArrangeButton != null)
            {
                reArrangeButton.Click += new RoutedEventHandler(reArrangeButton_Click);
            }

            Button configureButton = GetChildControl("ConfigureButton") as Button;
            if (configureButton != null)
            {
                configureButton.Click += new RoutedEventHandler(configureButton_Click);
            }

            paneViewGrid = GetChildControl("PaneViewGrid") as Grid;
            if (paneViewGrid != null)
            {
                paneViewGrid.MouseLeftButtonDown += new MouseButtonEventHandler(paneViewGrid_MouseLeftButtonDown);
                paneViewGrid.MouseLeftButtonUp += new MouseButtonEventHandler(paneViewGrid_MouseLeftButtonUp);
                paneViewGrid.MouseMove += new MouseEventHandler(paneViewGrid_MouseMove);
            }

            Thumb thumb = GetChildControl("Thumb") as Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += new DragDeltaEventHandler(thumb_DragDelta);
            }

            title = GetChildControl("Title") as TextBlock;
            if (title != null)
            {
                title.Text = startTitle;
            }

            // The builders are created even when a button lookup returned null, and all three
            // share the same dimension while using their own normal and disabled resource names.
            closeButtonBuilder = new Lornevia.CommonAndInterfaces.Utility.ButtonBuilder(serviceProvider, closeButton, Lornevia.CommonAndInterfaces.Utility.WpfScreenMeasure.Dimension(0.023), "PaneIconCloseNormal", "PaneIconCloseDisabled", 1.0);
            reArrangeButtonBuilder = new Lornevia.CommonAndInterfaces.Utility.ButtonBuilder(serviceProvider, reArrangeButton, Lornevia.CommonAndInterfaces.Utility.WpfScreenMeasure.Dimension(0.023), "PaneIconReArrangeNormal", "PaneIconReArrangeDisabled", 1.0);
            configureButtonBuilder = new Lornevia.CommonAndInterfaces.Utility.ButtonBuilder(serviceProvider, configureButton, Lornevia.CommonAndInterfaces.Utility.WpfScreenMeasure.Dimension(0.023), "PaneIconConfigureNormal", "PaneIconConfigureDisabled", 1.0);

            // A visibility stored through ConfigureButtonVisibility before the template existed is
            // pushed to the new builder here.
            configureButtonBuilder.Visibility = ConfigureButtonVisibility;

            // The parent is captured once here and bounds all dragging, resizing and shrink
            // handling, while ClipToBounds hides any part of the pane that lies outside it.
            panel = Parent as Panel;
            if (panel != null)
            {
                panel.ClipToBounds = true;
                if (panel != null)
                {
                    panel.SizeChanged += new SizeChangedEventHandler(parentPanel_SizeChanged);
                }
            }
        }

        /// <summary>
        /// This raises the event only while Docked, unlike the rearrange button, which forces
        /// Docked first.
        /// </summary>
        public void ReArrange()
        {
            if (PaneState == PaneState.Docked && OnReArrangePane != null)
            {
                OnReArrangePane(this);
            }
        }

        /// <summary>
        /// When the panel shrinks, the pane is moved back inside. With a new width of 500, left 400
        /// and width 200, left becomes 300. It never goes below 0. This sets Margin and the position
        /// field directly, not Position, whose setter skips one set after a state load.
        /// </summary>
        private void parentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Thickness newMargin = new Thickness(Margin.Left, Margin.Top, 0, 0);

            if (Margin.Left + ActualWidth > e.NewSize.Width)
            {
                newMargin.Left = Math.Max(0, e.NewSize.Width - ActualWidth);
            }
            if (Margin.Top + ActualHeight > e.NewSize.Height)
            {
                newMargin.Top = Math.Max(0, e.NewSize.Height - ActualHeight);
            }

            position = new Point(newMargin.Left, newMargin.Top);
            this.Margin = newMargin;
        }

        void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (panel != null)
            {
                // Shrinking is allowed only while the pane is larger than MinWidth, but growing is
                // always allowed. The right edge is clamped to the panel: with a panel width of
                // 600, a left of 450, a width of 100 and a change of +100, the width becomes
                // min(200, 150) = 150.
                if (ActualWidth > MinWidth || e.HorizontalChange > 0)
                {
                    Width = Math.Min(ActualWidth + e.HorizontalChange, panel.ActualWidth - Margin.Left);
                    PaneState = PaneState.Free;
                }
                if (ActualHeight > MinHeight || e.VerticalChange > 0)
                {
                    Height = Math.Min(ActualHeight + e.VerticalChange, panel.ActualHeight - Margin.Top);
                    PaneState = PaneState.Free;
                }
            }
        }

        void paneViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                // isDragging is only set when panel is non-null, so panel can be used here without
                // a check.
                Point pointRelativeCanvas = e.MouseDevice.GetPosition(panel);

                double newX = Math.Max(0, pointRelativeCanvas.X - pointRelativePane.X);
                double newY = Math.Max(0, pointRelativeCanvas.Y - pointRelativePane.Y);

                // Pulls the pane back so its right edge meets the panel edge. Example: with a
                // panel of 500, a pane of 200 and a newX of 350, the result is 350 - (550 - 500) =
                // 300.
                if (newX + ActualWidth > panel.ActualWidth)
                {
                    newX = newX - (newX + ActualWidth - panel.ActualWidth);
                }
                if (newY + ActualHeight > panel.ActualHeight)
                {
                    newY = newY - (newY + ActualHeight - panel.ActualHeight);
                }

                // When the pane is wider or taller than the panel, the pull-back above goes
                // negative, and this clamp lets the left or top edge win.
                if (newX < 0)
                {
                    newX = 0;
                }
                if (newY < 0)
                {
                    newY = 0;
                }

                // This goes through the Position setter, so it is subject to the one-time skip
                // after a state load.
                Position = new Point(newX, newY);
                PaneState = PaneState.Free;
            }
        }

        void paneViewGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
                // Releases the capture taken on button down.
                Mouse.Capture(null);
                this.Cursor = Cursors.Arrow;
            }
        }

        void paneViewGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (panel != null)
            {
                // The Help cursor marks an active drag, and button up resets it to Arrow.
                this.Cursor = Cursors.Help;
                isDragging = true;
                pointRelativePane = e.GetPosition(this);
                // Raised before capture so the owner can bring the pane to the front as the drag
                // begins.
                if (OnSetTopmost != null)
                {
                    OnSetTopmost(this);
                }
                // Capturing the grid keeps move and release events arriving even when the cursor
                // leaves the pane.
                Mouse.Capture(paneViewGrid);
            }
        }

        void configureButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnConfigurePane != null)
            {
                OnConfigurePane(this);
            }
        }

        void reArrangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting Docked restores DefaultSize before the owner relays out the pane.
            PaneState = PaneState.Docked;
            if (OnReArrangePane != null)
            {
                OnReArrangePane(this);
            }
        }

        void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnClosePane != null)
            {
                OnClosePane(this);
            }
            // Owners are notified first, then the virtual Close hook runs, and Dispose calls the
            // same hook.
            Close();
        }

        private DependencyObject GetChildControl(string ctrlName)
        {
            return GetTemplateChild(ctrlName);
        }

        /// <summary>
        /// The value is kept in a field so a setting made before OnApplyTemplate is applied once
        /// the builder exists.
        /// </summary>
        public Visibility ConfigureButtonVisibility
        {
            get
            {
                return configureButtonVisibility;
            }
            set
            {
                configureButtonVisibility = value;
                if (configureButtonBuilder != null)
                {
                    configureButtonBuilder.Visibility = value;
                }
            }
        }
        /// <summary>
        /// This is the backing delegate for the explicit PropertyChanged accessors, raised by
        /// Notify.
        /// </summary>
        private PropertyChangedEventHandler actionProperty;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { actionProperty += value; }
            remove { actionProperty -= value; }
        }

        protected void Notify(String propName)
        {
            if (actionProperty != null)
            {
                actionProperty(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected void Initialize(System.IServiceProvider serviceProvider)
        {
            // The serviceProvider argument must be non-null, otherwise this call throws
            // NullReferenceException.
            Logging.MsgLog.Initialize(serviceProvider.GetService(typeof(IStatusMessageSink3)));
        }

        /// <summary>
        /// This is a hook for derived panes, and the base version does nothing.
        /// </summary>
        protected virtual void Close()
        {
        }


        #region IDisposable Members

        public void Dispose()
        {
            Close();
            // The panel outlives the pane, so it must not keep the pane through its handler.
            if (panel != null)
            {
                panel.SizeChanged -= parentPanel_SizeChanged;
            }
        }
        #endregion

        #region IPersistState

        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            // This call is used to load one instance of state. See the documentation for IPersistState
            // for details.

            if (pUnkStateContext == null)
            {
                // Without a state context there is nothing to read, so the call reports not found.
                result = PersistStateNotFound;
                return;
            }

            result = PersistStateOk;

            try
            {
                // State is read only when the first-call bit is clear, and with the bit set the
                // call returns Ok without touching the pane.
                if ((PersistFirstCall & persistStateFlag) == 0)
                {
                    ParamStg paramStg = new ParamStg(pUnkStateContext);

                    if (paramStg == null)
                    {
                        result = PersistStateNotFound;
                        return;
                    }
                    // Each read passes the pane's current value as the second argument of
                    // GetDoubleValue.
                    Position = new Point(paramStg.GetDoubleValue("Left", Position.X), paramStg.GetDoubleValue("Top", Position.Y));
                    loaded = true; // Cause Position.set not to execute
                    Height = paramStg.GetDoubleValue("Height", Height);
                    Width = paramStg.GetDoubleValue("Width", Width);
                    // A derived pane receives the current result and may return a different one.
                    result = OnLoadState(paramStg, result);
                }
            }
            catch (Exception ex)
            {
                // Any exception yields the read-failed code and a debug log entry, and values
                // already applied before the throw stay in place.
                result = PersistSectionReadFailed;
                Logging.MsgLog.LogDebugMessage("PaneViewBase: Exception in LoadState: " + ex.Message);
            }
        }

        protected virtual int OnLoadState(ParamStg rootState, int result)
        {
            return result;
        }

        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = PersistStateOk;
            try
            {
                // persistStateFlag is ignored here, so state is written on every call.
                SaveState(new ParamStg(pUnkStateContext));
            }
            catch (Exception ex)
            {
                result = PersistSectionWriteFailed;
                Logging.MsgLog.LogDebugMessage("PaneViewBase: Exception in SaveState:" + ex.Message);
            }
        }

        private void SaveState(ParamStg rootState)
        {
            if (rootState != null)
            {
                rootState.SetDoubleValue("Left", Position.X);
                rootState.SetDoubleValue("Top", Position.Y);
                // The rendered ActualHeight and ActualWidth are stored, and loading assigns them
                // back to Height and Width.
                rootState.SetDoubleValue("Height", ActualHeight);
                rootState.SetDoubleValue("Width", ActualWidth);
                // The hook's return value is not used, so SaveState_r reports Ok unless an
                // exception is thrown.
                OnSaveState(rootState, PersistStateOk);
            }
        }

        protected virtual int OnSaveState(ParamStg rootState, int result)
        {
            return result;
        }

        #endregion
    }
}
