/*
 * Runs the application's main WPF window as a COM-visible component. It lays out a three-column
 * grid with a menu column on each side of a central grid, loads the menu, top bar and bottom bar
 * from MenuSystem.dll and a configured mode control from another assembly, and publishes its own
 * parameters through an embedded ParameterProvider. LoadConfiguration must run before
 * AcquireServices, because it fills the XML menu nodes and the run-control list that
 * AcquireServices, Start, Stop and ReleaseServices walk. Pointer movement near a side edge arms a
 * DispatcherTimer whose tick floats the unpinned menu over the window or hides it again. Button
 * tags, function keys and parameter writes become layout changes, snapshots, mode selection or
 * shutdown, and window and menu state is saved and restored through persist-state storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Forms_and_Control_utilities;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using System.Runtime.InteropServices;
using Lornevia.MenuManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.DebugManager;


namespace Lornevia.ScreenManagement.WindowManager
{
    /// <summary>
    /// Interaction logic for MainFrame.xaml
    /// </summary>
    [ProgId("Lornevia.ScreenManagement.WindowManager.MainFrame")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("88BC68C9-5582-466e-B29E-BF27FEE25AC5")]
    [ComVisible(true)]
    public partial class MainFrame : Window, IComponentInfo, IComponentRunControl,
                                             IParameterProviderDN, ILanguageUser,
                                             IPersistStateDN, ISkinUser,
                                             IWindowManager, IDataSourceObserver
    {
        /// <summary>
        /// Column indexes into the outer grid's ColumnDefinitions: left menu, central window area,
        /// right menu. SetMenuOn, SetMenuRight and SetMenuFloat move panelMenuSystem and replayLine
        /// between these columns and set the two side columns' widths.
        /// </summary>
        private static class OurGrid
        {
            public const int ColumnLeftMenu = 0;
            public const int ColumnWindow = 1;
            public const int ColumnRightMenu = 2;
        }

        /// <summary>
        /// The screen zone last seen under the pointer. SetMenuVisibility changes it, and
        /// MenuTimerTick reads it to decide whether to float the menu left, float it right, or hide
        /// it.
        /// </summary>
        private enum ScreenPosition
        {
            Left = 0,
            Right = 1,
            Center = 2
        }

        // Assume mouse distance to Echogram Ctr. < MinDX for left or right menu
        const int HorizontalMargin = 10;

        /// <summary>
        /// Storage wrapper for the non-default state passed to LoadState_r or SaveState_r. Each of
        /// those calls replaces it.
        /// </summary>
        private ParamStg _rootState;
        /// <summary>
        /// Storage wrapper for the default state. LoadState_r builds it only when bit 1 of the
        /// persist flag is set.
        /// </summary>
        private ParamStg _rootDefaultState;

        private ISkinManager _skinManager;
        private ILanguageManager _languageManager;

        /// <summary>
        /// Loop target in AcquireServices, where each entry gets InitializeSkin with the skin
        /// manager once services are acquired.
        /// </summary>
        private readonly List<ISkinUser> _skinUsers = new List<ISkinUser>(5);
        /// <summary>
        /// Components that get run-control calls in list order: the menu system, the replay line
        /// and the mode control (or its DataContext). LoadConfiguration fills it, and
        /// AcquireServices, Start, Stop, ReleaseServices, LoadState_r and SaveState_r all iterate
        /// it.
        /// </summary>
        private readonly List<RunControlWrapper> _objectInfoControls = new List<RunControlWrapper>(5);
        /// <summary>
        /// The integrator cast to IComponentContainer in AcquireServices. OnStopped uses it to shut
        /// down all components before the application exits.
        /// </summary>
        private IComponentContainer _componentContainer;
        private IDebugManager _debugManager;

        /// <summary>
        /// Holds every parameter this window publishes. The IParameterProviderDN members mostly
        /// delegate to it, and WindowProperties receives it in the constructor.
        /// </summary>
        private readonly ParameterProvider _paramProv = new ParameterProvider();
        private readonly IntParameter _debug = new IntParameter();
        private readonly BoolParameter _createSnapShot = new BoolParameter();
        private readonly BoolParameter _openSnapShotFolder = new BoolParameter();
        private readonly StringParameter _snapShotFolder = new StringParameter();
        /// <summary>
        /// Writes and opens screen snapshots. Its Folder is set when the SnapShotFolder parameter
        /// is written, which AcquireServices does once from the installation data paths.
        /// </summary>
        private readonly SnapShot _snapShot = new SnapShot();
        private readonly BoolParameter _menuRight = new BoolParameter();
        private readonly BoolParameter _menuShownRight = new BoolParameter();
        /// <summary>
        /// True when the menu is locked on screen. While true, SetMenuFloat does nothing and
        /// SetMenuRight gives the menu's column a fixed width.
        /// </summary>
        private readonly BoolParameter _menuPinned = new BoolParameter();
        /// <summary>
        /// Set to the name of the last function key pressed, e.g. "F5", so subscribers of the
        /// PushedFunctionKey parameter see each press.
        /// </summary>
        private readonly StringParameter _pushedFunctionKey = new StringParameter();
        private readonly StringParameter _workspaceState = new StringParameter();
        private readonly BoolParameter _workspaceZoomView = new BoolParameter();
        private readonly BoolParameter _workspaceVerticalSliceView = new BoolParameter();

        /// <summary>
        /// DataContext of the window. It holds product name and number and the background brush for
        /// XAML bindings, and saves and loads its own state under a key named after it.
        /// </summary>
        private readonly WindowProperties _windowProperties;
        /// <summary>
        /// The mode control created from the AssemblyName/AssemblyType configuration. It stays null
        /// when either value is empty or the created object is not a UserControl.
        /// </summary>
        private UserControl _modeControl; 
        private readonly IMenuSystem _menuSystem;
        private readonly IMenu _topBar;
        private readonly IMenu _bottomBar;

        /// <summary>
        /// Remembers the bounds of the window in the Normal state, so that maximizing or minimizing
        /// does not overwrite the restore position.
        /// </summary>
        private readonly WindowPosition _normalizedWindowPosition;

        // Timer is used to set the menu sytem on or off when mouse moves to an edge of the screen 
        private readonly DispatcherTimer _menuTimer = new DispatcherTimer();
        /// <summary>
        /// Starts at Center, so the first move into the centre band arms no hide timer.
        /// </summary>
        private ScreenPosition _mouseInScreenPosition = ScreenPosition.Center;
        /// <summary>
        /// Starts at (10, 10). If the pointer leaves before any move, SetMenuVisibility takes this
        /// as the left half and treats the exit as the left edge.
        /// </summary>
        private Point _previousMousePoint = new Point(MainFrame.HorizontalMargin, MainFrame.HorizontalMargin);

        /// <summary>
        /// Created on the first NotifyActiveSourceChanged call and then resubscribed each time the
        /// active source changes.
        /// </summary>
        private ParameterProxySet _paramSet;                         // Subscribed parameter
        /// <summary>
        /// Proxy for OperationControl/MainOperation. Its value changes show the replay line for
        /// "Replay" and hide it for anything else.
        /// </summary>
        private readonly StringParameterProxy _parameterOperationMode = new StringParameterProxy();

        // Menu delays/timeouts
        private int _msMenuOffDelay = 3000;
        /// <summary>
        /// Delay before a left-edge float, from msMenuLeftOnDelay in configuration. It is 0 ms
        /// unless configured, so the menu floats on the next dispatcher tick.
        /// </summary>
        private int _msMenuLeftOnDelay;
        private int _msMenuRightOnDelay;

        // Misc
        private bool _isStopping;
        /// <summary>
        /// Children reported through IComponentInfo.Children, in the order LoadConfiguration adds
        /// them: mode control, top bar, bottom bar, replay line, menu system.
        /// </summary>
        private readonly System.Collections.ArrayList _enumObjects = new System.Collections.ArrayList();


        /// <summary>
        /// The three nodes below are read from the menu XML in LoadConfiguration and passed to the
        /// menu system, top bar and bottom bar Load calls in AcquireServices.
        /// </summary>
        private XmlNode _nodeMenuControl;
        private XmlNode _nodeTopLine;
        private XmlNode _nodeBottomLine;

        /// <summary>
        /// Folder name appended to the application data root to form the snapshot folder.
        /// ScreenDumpFolder in configuration overrides the default.
        /// </summary>
        private string _screenDumpFolder = "ScreenDump";

        /// <summary>
        /// Created only when the configuration sets ReplaceSystemCursor. Otherwise it stays null
        /// and every use is skipped.
        /// </summary>
        SystemCursor _systemCursor;

        /// <summary>
        /// Set from the non-default state in LoadState_r. Start builds a FormLauncher from a clone
        /// of it, so LoadState_r must run before Start for that to happen.
        /// </summary>
        IHierarchicalParameterStg _windowManagerStateStorage;

        /// <summary>
        /// Read from Chart/EncPath in configuration and exposed through the EncPath property.
        /// </summary>
        string _encPath;

        #region Constructor
        public MainFrame()
        {
            // Has to come first: the named XAML elements used below, such as gridEchogram and the
            // three panels, exist only after InitializeComponent.
            InitializeComponent();

            Progress.IsWpf = true;

            // Only a starting value. SetMenuVisibility replaces the interval with one of the
            // configured delays before each Start.
            _menuTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _menuTimer.Tick += MenuTimerTick;

            // WindowProperties gets the parameter provider before the parameters are added to it,
            // and then becomes the DataContext for bindings in the XAML.
            _windowProperties = new WindowProperties(_paramProv);

            gridEchogram.LayoutUpdated += GridEchogramLayoutUpdated;
            DataContext = _windowProperties;

            // Each Initialize sets name, description and default value, and the parameter is then
            // added to _paramProv. SetParameter_r on this window ends by storing into these same
            // entries.
            _paramProv.Add(_debug.Initialize("Debug", "Enable output of debug messages", 0));
            _paramProv.Add(_createSnapShot.Initialize("CreateSnapShot", "Create a snapshot of the application screen on file", false));
            _paramProv.Add(_snapShotFolder.Initialize("SnapShotFolder", "Relative path for snapshot image files", ""));
            _paramProv.Add(_pushedFunctionKey.Initialize("PushedFunctionKey", "Last Function Key pushed", ""));
            _paramProv.Add(_openSnapShotFolder.Initialize("OpenSnapShotFolder", "Open folder to view and administrate snapshots", false));
            _paramProv.Add(_menuRight.Initialize("MenuRight", "Position of pinned menu: right (true), left (false)", true));
            _paramProv.Add(_menuShownRight.Initialize("MenuShownRight", "Position of shown menu: right (true), left (false)", true));
            _paramProv.Add(_menuPinned.Initialize("MenuPinned", "Menu locked on screen (not floating)", true));
            _paramProv.Add(_workspaceState.Initialize("WorkspaceState", "SaWorkspace modes: ViewAll, MaximizeUpperLeft, MaximizeUpperRight, MaximizeLowerLeft, MaximizeLowerRight", "ViewAll"));
            _paramProv.Add(_workspaceZoomView.Initialize("WorkspaceZoomView", "SaWorkspace Zoom view visible", false));
            _paramProv.Add(_workspaceVerticalSliceView.Initialize("WorkspaceVerticalSliceView", "SaWorkspace VerticalSlice view visible", false));

            // The menu system, top bar and bottom bar all come from one assembly under the
            // application's bin folder. Any of them is null if creation fails or the object lacks
            // the cast interface.
            string menuSystemDll = ApplicationProperties.ApplicationRootPath + "\\bin\\MenuSystem.dll";
            _menuSystem = AddUserControl(menuSystemDll, "Lornevia.MenuManagement.Menu.MenuSystem", panelMenuSystem) as IMenuSystem;
            _topBar = AddUserControl(menuSystemDll, "Lornevia.MenuManagement.TopBar.TopBar", panelTopBar) as IMenu;
            _bottomBar = AddUserControl(menuSystemDll, "Lornevia.MenuManagement.BottomBar.BottomBar", panelBottomBar) as IMenu;

            // Created after InitializeComponent because it wraps this window. Positions are saved
            // from the location-change and size-change handlers.
            _normalizedWindowPosition = new WindowPosition(this);

            SizeChanged += MainFrame_SizeChanged;
        }
        #endregion

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            List<Key> functionKeyList = new List<Key>
                    {
                        Key.F1,
                        Key.F2,
                        Key.F3,
                        Key.F4,
                        Key.F5,
                        Key.F6,
                        Key.F7,
                        Key.F8,
                        Key.F9,
                        Key.F10,
                        Key.F11,
                        Key.F12
                    };

            // Function keys are marked handled so no other handler acts on them. The key name, for
            // example "F5", is published through the PushedFunctionKey parameter. F10 arrives as
            // Key.System with the key itself in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Only F1 through F12 are caught. Pressing the same key twice writes the same value
            // again.
            if (functionKeyList.Contains(key))
            {
                // F10 is taken from SystemKey above, so it is marked handled and published like
                // the other function keys.
                e.Handled = true;//Ensure nobody else uses these keys (Eg. F11)
                _pushedFunctionKey.Value = key.ToString();
            }
            else
            {
                // Non-function keys are explicitly left unhandled for later handlers.
                e.Handled = false;
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                //when the Ctrl+mouse right button is clicked, the mouse
                //nearby sos elements will be copyed to ClipBoard. Otherwise, the function
                //is just like other UI elements move the mouse, and its function look like
                //the event is passed through, and the original onclick event is passed on other
                //obiect too. So I use this Method, and later on, other UI elements will get the event
                //and do some action. This event can be handled in other UI elements
                ClipboardUtil.CopyNearestWpfSosElement(e.OriginalSource);
            }
            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Saving on every move keeps the restore position current for SaveState_r.
        /// SaveWindowPosition ignores moves while the window is maximized or minimized.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            SaveWindowPosition();
            base.OnLocationChanged(e);
        }

        private void MainFrame_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SaveWindowPosition();
        }

        private void SaveWindowPosition()
        {
            // In the Maximized and Minimized states the window reports screen-filling or icon
            // bounds, which must not replace the remembered normal bounds.
            if (WindowState == System.Windows.WindowState.Normal)
            {
                _normalizedWindowPosition.SavePosition();
            }
        }

        // Create instance of user control and add to panel if succeded
        private static UserControl AddUserControl(string assemblyName, string namespaceUserControl, Panel panel)
        {
            // Instantiator is given the assembly path and full type name. A null result adds
            // nothing to the panel, and the caller receives null.
            UserControl userControl = Instantiator.CreateInstance<UserControl>(assemblyName, namespaceUserControl);

            if (userControl != null)
            {
                panel.Children.Add(userControl);
                return userControl;
            }
            return null;
        }

        // When the echo ctrl changes size - the control window should be resized to be 
        // exactly the same size of the echogram panel
        private void GridEchogramLayoutUpdated(object sender, EventArgs e)
        {            
            // Set the modeControl's width to be equal to the first column width of gridEchogram
            if (_modeControl != null)
            {
                // Row 0, column 0 of gridEchogram sets the mode control's size. LayoutUpdated
                // fires after every layout pass, so any resize of the grid is followed.
                _modeControl.Width = gridEchogram.ColumnDefinitions[0].ActualWidth;
                _modeControl.Height = gridEchogram.RowDefinitions[0].ActualHeight;
            }
        }

        // Set menu visibility on or off and handle
        // timer properties for delays in menu visibility
        private void SetMenuVisibility(bool readMousePosition)
        {
            // Reading the pointer is skipped on mouse leave. The last seen position is then pushed
            // just inside the nearer edge band, so leaving the window counts as reaching that
            // edge.
            Point mousePos = _previousMousePoint;

            if (readMousePosition)
            {
                mousePos = Mouse.GetPosition(grid);
                _previousMousePoint = mousePos;
            }
            // Use a slightly imprecise but significantly more performance friendly mechanism when XamlExlorer is open
            else if (_previousMousePoint.X > (grid.ActualWidth / 2))
            {
                // One pixel inside the right edge band, so leaving here counts as the right edge
                mousePos.X = grid.ActualWidth - MainFrame.HorizontalMargin + 1;
            }
            else
            {
                // One pixel inside the left edge band, so leaving here counts as the left edge
                mousePos.X = MainFrame.HorizontalMargin - 1;
            }

            // Zones with HorizontalMargin 10 and a grid 1000 wide: left is -50 < X <= 10, right is
            // 990 <= X < 1050, and everything else is centre. The 50-pixel slack lets points just
            // outside the grid still count as an edge.
            if (mousePos.X <= HorizontalMargin && mousePos.X > -50)
            {
                // The interval is set and the timer restarted only when the zone changes (setting
                // the interval of a running timer restarts it too), so staying at an edge does not
                // keep postponing the tick.
                if (ScreenPosition.Left != _mouseInScreenPosition)
                {
                    // Stop then Start restarts the countdown from zero with the new delay, so the
                    // tick comes one full delay after the pointer entered the zone.
                    _menuTimer.Interval = new TimeSpan(0, 0, 0, 0, _msMenuLeftOnDelay);
                    _menuTimer.Stop();
                    _mouseInScreenPosition = ScreenPosition.Left;
                    _menuTimer.Start();
                }
            }
            else if (mousePos.X >= (grid.ActualWidth - HorizontalMargin) && mousePos.X < grid.ActualWidth + 50)
            {
                if (ScreenPosition.Right != _mouseInScreenPosition)
                {
                    _menuTimer.Interval = new TimeSpan(0, 0, 0, 0, _msMenuRightOnDelay);
                    _menuTimer.Stop();
                    _mouseInScreenPosition = ScreenPosition.Right;
                    _menuTimer.Start();
                }
            }
            else if (ScreenPosition.Center != _mouseInScreenPosition)
            {
                // Uses the off delay, 3000 ms unless msMenuOffDelay is configured. The pointer
                // must stay away from both edges this long before MenuTimerTick checks whether to
                // hide the menu.
                _menuTimer.Interval = new TimeSpan(0, 0, 0, 0, _msMenuOffDelay);
                _menuTimer.Stop();
                _mouseInScreenPosition = ScreenPosition.Center;
                _menuTimer.Start();
            }
        }

        // _menuTimer triggered - switch menu on or off depending on delays and cursor position
        private void MenuTimerTick(object sender, EventArgs e)
        {
            // The timer is not stopped here, so the action for the current zone repeats on every
            // interval while the pointer stays in it.
            switch (_mouseInScreenPosition)
            {
                case ScreenPosition.Left:
                    SetMenuFloat(true, MenuPosition.Left);
                    break;
                case ScreenPosition.Right:
                    SetMenuFloat(true, MenuPosition.Right);
                    break;
                case ScreenPosition.Center:
                    // The menu is hidden only if it is currently visible and the pointer is not
                    // over any part of it.
                    UserControl menuSystem = MenuSystem as UserControl;

                    if (menuSystem != null && menuSystem.Visibility == Visibility.Visible)
                    {
                        // When the index flips the number that indicates the position must be inverted
                        Point mousePos = Mouse.GetPosition(grid);

                        // The grid position is mirrored for a right-side menu, e.g. width 1000 and
                        // X 980 become 20, before it is hit-tested against the menu control.
                        if (MenuPosition.Right == MenuSystem.Position)
                        {
                            mousePos.X = grid.ActualWidth - mousePos.X;
                        }

                        if ((menuSystem.InputHitTest(mousePos) == null))
                        {
                            // With menuFloat false, the position argument is not used by
                            // SetMenuFloat. The call only hides the panel, and only when the menu
                            // is unpinned.
                            SetMenuFloat(false, MenuPosition.Right);
                        }
                    }
                    break;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // false means the last stored position is used instead of reading the pointer, which
            // may no longer be over the grid.
            SetMenuVisibility(false);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Each move re-evaluates the pointer zone. The timer is re-armed only when the zone
            // differs from the stored one.
            SetMenuVisibility(true);
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any click in the window first closes open context areas of the menu system, then
            // normal processing continues.
            MenuSystem.CloseContextAreas();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Reacts only when the event's original source is exactly an Image with a Tag. The "Logo"
        /// tag opens the components dialog when left Shift is held or both mouse buttons are down,
        /// and otherwise toggles between Normal and Maximized. A minimized window goes back to
        /// Normal.
        /// </summary>
        private void Control_DoubleClick(object sender, RoutedEventArgs e)
        {
            if (typeof(Image) == e.OriginalSource.GetType())
            {
                Image button = (Image)e.OriginalSource;
                if (button.Tag != null)
                {
                    switch (button.Tag.ToString())
                    {
                        case "Logo":
                            if (Keyboard.IsKeyDown(Key.LeftShift) || (Mouse.LeftButton == MouseButtonState.Pressed && Mouse.RightButton == MouseButtonState.Pressed))
                            {
                                if (_debugManager != null)
                                {
                                    _debugManager.ShowComponentsDialog();
                                }
                            }
                            else
                            {
                                WindowState = WindowState == System.Windows.WindowState.Normal ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
                            }
                            break;
                    }
                }
            }
        }

        #region OnClick Events

        // On click events for parameter control 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Holds the status from parameter writes in the switch below. Its value is not checked
            // afterwards.
            int result;

            // Comparing exact types means classes derived from Button or RadioButton fall through
            // both branches and are ignored.
            if (typeof(Button) == e.OriginalSource.GetType())
            {
                Button button = (Button)e.OriginalSource;
                if (button.Tag != null)
                {
                    switch (button.Tag.ToString())
                    {
                        case "MenuOnOff":
                            // Toggling writes the parameter first, so SetMenuOn and the later
                            // SaveState_r see the new pinned value.
                            _menuPinned.Value = !_menuPinned.Value;
                            SetMenuOn(_menuPinned.Value);
                            break;

                        case "CloseApplication":
                            // Shutdown order: show the processing cursor, restore the system
                            // cursor if it was replaced, publish OperationMode.Shutdown to the
                            // parameter server, then stop the system. OnStopped runs when an
                            // IOnOff service reports stopping, or at once when there is none.
                            Cursor = OurCursors.Processing;
                            if (_systemCursor != null)
                            {
                                _systemCursor.ResetSystemCursor();
                            }
                            IParameterServerDN paramServer = LocateService<IParameterServerDN>();
                            if (paramServer != null)
                            {
                                paramServer.SetParameterNC_r("Local/OperationControl/OperationMode", (Int32)OperationMode.Shutdown, out result);
                            }
                            
                            IOnOff onOff = LocateService<IOnOff>();
                            if (onOff != null)
                            {
                                onOff.OnStopped += OnStopped;
                                onOff.StopSystem();
                            }
                            else
                            {
                                OnStopped();
                            }
                            break;

                        case "NormalizeMaximize":
                            WindowState = WindowState == System.Windows.WindowState.Normal ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
                            break;

                        case "Minimize":
                            WindowState = System.Windows.WindowState.Minimized;
                            break;
                        case "Snapshot":
                            MakeSnapshot();
                            break;
                        case "OpenSnapShotFolder":
                            OpenSnapShotFolder();
                            break;
                    }
                }
            }
            else if (typeof(RadioButton) == e.OriginalSource.GetType())
            {
                RadioButton button = (RadioButton)e.OriginalSource;
                if (button.Tag != null)
                {
                    // A RadioButton's Tag is sent as SelectedMode to the mode control, and only
                    // when that control provides parameters.
                    IParameterProviderDN paramProv = _modeControl as IParameterProviderDN;
                    if (paramProv != null)
                    {
                        paramProv.SetParameter_r("SelectedMode", button.Tag, out result);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the shutdown to the window's dispatcher, so it can be called from the IOnOff stop
        /// event on any thread. _isStopping makes later calls do nothing, so components are shut
        /// down once before Application.Shutdown.
        /// </summary>
        private void OnStopped()
        {
            MainWindowDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                if (!_isStopping)
                {
                    _isStopping = true;

                    _componentContainer.ShutdownComponents();
                    Application.Current.Shutdown();
                }
                return null;
            }), null);
        }

        /// <summary>
        /// The null checks on _snapShot never fail, because the field is readonly and set at
        /// construction.
        /// </summary>
        private void MakeSnapshot()
        {
            if (_snapShot != null)
            {
                _snapShot.MakeSnapShot(this);
            }
        }

        private void OpenSnapShotFolder()
        {
            if (_snapShot != null)
            {
                _snapShot.OpenSnapShotFolder();
            }
        }

        #endregion


        //Turn the replay line on or off

        private void ShowReplayLine(bool show)
        {
            // Posted at Input priority so callers on any thread, such as the operation-mode change
            // handler, can use it. The visibility changes after the current dispatcher work.
            MainWindowDispatcher.BeginInvoke(DispatcherPriority.Input, new DispatcherOperationCallback(delegate
            {
                replayLine.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

                return null;
            }), null);
        }

        // Set the display attribute of the menu component according to menuOn and menuRight
        // Either pinned position defined by _menuRight (not float) or
        // floating menu showing dependent of mouse position (float)
        private void SetMenuFloat(bool menuFloat, MenuPosition menuPosition)
        {
            // This first check stops a pinned menu from arming any dispatcher work. The second
            // pinned check inside the delegate rereads the value when the posted work runs.
            if (_menuPinned.Value)
            { return; }  // Float sequence not active if menu pinned

            MainWindowDispatcher.BeginInvoke(DispatcherPriority.Input, new DispatcherOperationCallback(delegate
            {
                if (MenuPosition.Right == menuPosition)
                {
                    if (menuFloat)
                    {
                        // Right float: the right column collapses to zero and the menu moves into
                        // the window column, right-aligned. With the column span of 2 set below,
                        // it overlays the window area instead of narrowing it.
                        grid.ColumnDefinitions[OurGrid.ColumnRightMenu].Width = new GridLength(0);
                        Grid.SetColumn(panelMenuSystem, OurGrid.ColumnWindow);
                        panelMenuSystem.HorizontalAlignment = HorizontalAlignment.Right;

                        MenuSystem.Position = menuPosition;
                        _menuShownRight.Value = true;
                    }                
                }
                else if (menuFloat)
                {
                    // Left float: the menu stays in the zero-width left column, left-aligned. The
                    // span of 2 below lets it extend over the window column.
                    grid.ColumnDefinitions[OurGrid.ColumnLeftMenu].Width = new GridLength(0);
                    Grid.SetColumn(panelMenuSystem, OurGrid.ColumnLeftMenu);
                    panelMenuSystem.HorizontalAlignment = HorizontalAlignment.Left;

                    MenuSystem.Position = menuPosition;
                    _menuShownRight.Value = false;
                }

                if (menuFloat)
                {
                    Grid.SetColumnSpan(panelMenuSystem, 2);
                    panelMenuSystem.Visibility = System.Windows.Visibility.Visible;
                }
                else if (!_menuPinned.Value)
                {
                    panelMenuSystem.Visibility = System.Windows.Visibility.Hidden;
                }
                return null;
            }), null);
        }

        // _paramProv attribute __Menu__ - button pressed - switch between palettes
        private void SetMenuOn(bool on)
        {
            // Pinned on: the replay line spans two columns, leaving the menu's side free, and
            // SetMenuRight places the menu and sizes its column. Off: the menu is hidden and both
            // side columns go to zero width. The replay line then spans all three columns, and
            // gridEchogram is put back into the window column alone.
            if (on)
            {
                Grid.SetColumnSpan(replayLine, 2);
                panelMenuSystem.Visibility = System.Windows.Visibility.Visible;

                SetMenuRight(_menuRight.Value);
            }
            else  // Switch menu off
            {
                Grid.SetColumnSpan(replayLine, 3);
                panelMenuSystem.Visibility = System.Windows.Visibility.Hidden;
                grid.ColumnDefinitions[OurGrid.ColumnLeftMenu].Width = new GridLength(0);
                grid.ColumnDefinitions[OurGrid.ColumnRightMenu].Width = new GridLength(0);
                Grid.SetColumn(gridEchogram, OurGrid.ColumnWindow);
                Grid.SetColumnSpan(gridEchogram, 1);
            }
        }

        // _paramProv attribute __MenuRight__ - Set menu right or left and show on selection
        // Called when button pressed - assume that visibility of menu is handled elsewhere
        private void SetMenuRight(bool right)
        {
            // The replay line starts in column 0 when the menu is right and in column 1 when it is
            // left. With the span of 2 set in SetMenuOn, it covers the two columns the menu does
            // not use.
            if (right)
            {
                Grid.SetColumn(replayLine, OurGrid.ColumnLeftMenu);
                grid.ColumnDefinitions[OurGrid.ColumnLeftMenu].Width = new GridLength(0);
                Grid.SetColumn(panelMenuSystem, OurGrid.ColumnRightMenu);
                if (_menuPinned.Value)
                {
                    // A pinned menu takes the column width from MenuSystem.Width, e.g. 200 makes
                    // the right column 200 pixels wide. Unpinned, the column keeps its current
                    // width and the menu relies on floating.
                    grid.ColumnDefinitions[OurGrid.ColumnRightMenu].Width = new GridLength(MenuSystem.Width);
                }

                MenuSystem.Position = MenuPosition.Right;
                panelMenuSystem.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                Grid.SetColumn(replayLine, OurGrid.ColumnWindow);
                grid.ColumnDefinitions[OurGrid.ColumnRightMenu].Width = new GridLength(0);
                Grid.SetColumn(panelMenuSystem, OurGrid.ColumnLeftMenu);
                if (_menuPinned.Value)
                {
                    grid.ColumnDefinitions[OurGrid.ColumnLeftMenu].Width = new GridLength(MenuSystem.Width);
                }

                MenuSystem.Position = MenuPosition.Left;
                panelMenuSystem.HorizontalAlignment = HorizontalAlignment.Left;
            }

            _menuShownRight.Value = right;
        }

        #region Create menu system for left side mode bar
        /// <summary>
        /// Replaces the bottom bar's mode tabs with the given list and selects its first entry. The
        /// raw value is cast with as, so a value that is not a List&lt;string&gt; is passed on as
        /// null and selection is skipped. Exceptions are logged as debug messages and not rethrown.
        /// </summary>
        private void CreateModeTabs(object rawModeList)
        {
            try
            {
                ((IBottomBarModes)_bottomBar).Clear();
                List<string> modeList = rawModeList as List<string>;
                ((IBottomBarModes)_bottomBar).Add(modeList);

                if (modeList != null)
                {
                    //Set the "active" state for the mode selected by SelectedModeName, if any
                    ((IBottomBarModes)_bottomBar).Select(modeList[0]);
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in CreateModetabs " + e.Message);
            }
        }
        #endregion

        #region IComponentInfo - Ours
        /// <summary>
        /// Backing values for the explicit IComponentInfo properties. The component host assigns
        /// them through that interface.
        /// </summary>
        protected string ComponentName { get; set; }
        protected string ComponentDescription { get; set; }
        protected int ComponentId { get; set; }

        /// <summary>
        /// The service provider handed to AcquireServices. LocateService and the run-control
        /// forwarding depend on it.
        /// </summary>
        protected IServiceProvider Integrator
        {
            get;
            set;
        }

        protected IHierarchicalParameterStg ConfigStg
        {
            get;
            set;
        }

        /// <summary>
        /// Returns default(T), null for interfaces, until AcquireServices has stored an integrator.
        /// A service whose object does not match T throws InvalidCastException from the cast.
        /// </summary>
        public T LocateService<T>()
        {
            if (Integrator != null)
            {
                return (T)Integrator.GetService(typeof(T));
            }
            return default(T);
        }
        #endregion

        #region IComponentInfo - Explicit implementation
        string IComponentInfo.Name
        {
            set
            {
                ComponentName = value;
            }
            get
            {
                return ComponentName;
            }
        }

        int IComponentInfo.Id
        {
            set
            {
                ComponentId = value;
            }
            get
            {
                return ComponentId;
            }
        }

        string IComponentInfo.Description
        {
            set
            {
                ComponentDescription = value;
            }
            get
            {
                return ComponentDescription;
            }
        }

        /// <summary>
        /// Returns the live list, so it is empty before LoadConfiguration and may include a null
        /// entry when no mode control was created.
        /// </summary>
        IEnumerable IComponentInfo.Children
        {
            get
            {
                return _enumObjects;
            }
        }

        /// <summary>
        /// Children that do not implement IComponentInfo, including null entries, are skipped. If
        /// two children share the requested name, the first in list order wins.
        /// </summary>
        object IComponentInfo.GetChildByName(string child)
        {
            // LINQ statement to enable only the object with name child 
            // to be returned -OR- null in case of an error or not found

            return (from o in ((IComponentInfo)this).Children.Cast<object>()
                    let e = new { o = o, ci = o as IComponentInfo }
                    where e.ci != null
                    where e.ci.Name == child
                    select e.o).FirstOrDefault();
        }
        #endregion

        #region IComponentRunControl - ours
        /// <summary>
        /// Reads configuration in nested sections: Chart for EncPath, then Container for menu side,
        /// delays, product texts, the menu file and the screen dump folder. MenuColumn and
        /// WindowType are entered while Container is still open. It creates the mode control and
        /// fills the run-control and child lists, so it must run before AcquireServices.
        /// </summary>
        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            // Paramater stg is null or of a bad class type - Then return false
            if (stg == null)
            {
                throw new NullReferenceException("Input is null in Mainframe:LoadConfiguration");
            }

            // A local wrapper over the raw storage. EnterKey and LeaveKey move it between sections
            // without touching the caller's object.
            ParamStg myStg = new ParamStg(stg.RawSTG);

            if (myStg.GetBoolValue("ReplaceSystemCursor", false))
            {
                _systemCursor = new SystemCursor();
                _systemCursor.SetSystemCursor(SystemCursor.SkinType.Default);
            }     

            myStg.EnterKey("Chart");
            _encPath = myStg.GetStrValue("EncPath", string.Empty);
            myStg.LeaveKey();

            myStg.EnterKey("Container");

            // An exact, case-sensitive match: "left" selects the left side, while "right", "Left"
            // or any other text selects the right side for both the pinned and the shown position.
            string menuPosition = myStg.GetStrValue("MenuPosition", "right");
            switch (menuPosition)
            {
                case "right":
                    _menuRight.Value = true;
                    _menuShownRight.Value = true;
                    break;

                case "left":
                    _menuRight.Value = false;
                    _menuShownRight.Value = false;
                    break;

                default:
                    _menuRight.Value = true;
                    _menuShownRight.Value = true;

                    break;
            }

            // A missing key keeps the current value: 3000 ms for off and 0 ms for the left and
            // right on-delays.
            _msMenuOffDelay = myStg.GetLongValue("msMenuOffDelay", _msMenuOffDelay);
            _msMenuLeftOnDelay = myStg.GetLongValue("msMenuLeftOnDelay", _msMenuLeftOnDelay);
            _msMenuRightOnDelay = myStg.GetLongValue("msMenuRightOnDelay", _msMenuRightOnDelay);

            if (_topBar is ITopBar)
            {
                ITopBar topBar = _topBar as ITopBar;

                string strEchoType = "";
                if (ApplicationProperties.ApplicationInstance != null)
                {
                    if (ApplicationProperties.ApplicationInstance.Length > 0)
                    {
                        strEchoType += " " + ApplicationProperties.ApplicationInstance;
                    }
                }
                // The sub text is the configured ProductSubText plus a space and the application
                // instance when that is non-empty. For example, "Sub" with instance "B" gives "Sub
                // B".
                topBar.ProductSubText = myStg.GetStrValue("ProductSubText", "") + strEchoType;
            }

            // Posted to the dispatcher, so the replay line's visibility is applied after this
            // method returns.
            ShowReplayLine(myStg.GetBoolValue("ReplayLine", false));

            // Initialize nodes from xmlfile 
            string menuFileName = myStg.GetStrValue("MenuFile", @"Bin\Menu.dll");
            // The menu file path is relative to the application root. The three nodes under SOS
            // are kept for the Load calls in AcquireServices, and a missing node is stored as
            // null.
            XmlDocument doc = MenuInit.Load(ApplicationProperties.ApplicationRootPath, menuFileName);
            _nodeMenuControl = doc.SelectSingleNode("SOS/MenuControl");
            _nodeTopLine = doc.SelectSingleNode("SOS/TopLine");
            _nodeBottomLine = doc.SelectSingleNode("SOS/BottomLine");

            _windowProperties.ProductName = myStg.GetStrValue("ProductNameLetters", "ES");
            _windowProperties.ProductNumber = myStg.GetStrValue("ProductNameDigits", "50");

            // Made visible here. Start later calls SetMenuOn with the pinned value, which may hide
            // the menu again.
            panelMenuSystem.Visibility = System.Windows.Visibility.Visible; // Always set visible - might be turned off later on

            _screenDumpFolder = myStg.GetStrValue("ScreenDumpFolder", _screenDumpFolder);

            // Add to run time control list (object control) and load configuration if IObjectRunControl on top level
            // Get the menu and loadconfiguration - located as upper level of the xmltree
            myStg.EnterKey("MenuColumn");
            IComponentRunControl menuSystem = MenuSystem as IComponentRunControl;

            if (menuSystem != null)
            {
                // The menu system is the first run-control entry, so it is started, stopped and
                // persisted before the replay line and the mode control.
                _objectInfoControls.Add(new RunControlWrapper(null, menuSystem));
                menuSystem.LoadConfiguration(myStg);
            }
            else
                MsgLog.LogDebugMessage("Failed to get the IObjectRunControl interface for the menuSystem");
            // Leaves MenuColumn only. The following WindowType key is still read inside Container.
            myStg.LeaveKey();          

            // Load stored properties for replay line
            _objectInfoControls.Add(new RunControlWrapper(null, this.replayLine));

            myStg.EnterKey("WindowType");

            string assemblyName = myStg.GetStrValue("AssemblyName", "");
            string assemblyType = myStg.GetStrValue("AssemblyType", "");
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(assemblyType))
            {
                MsgLog.LogDebugMessage("Error in configuration file, AssemblyName = " + assemblyName
                  + " , and AssemblyType = " + assemblyType);
            }
            else
            {
                // The assembly name is resolved against the full application root path. If
                // LoadFrom or CreateInstance throws, the exception leaves LoadConfiguration,
                // because this method has no try block.
                string path = System.IO.Path.GetFullPath(ApplicationProperties.ApplicationRootPath) + "\\" + assemblyName;
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(path);
                _modeControl = assembly.CreateInstance(assemblyType) as UserControl;
            }

            if (_modeControl != null)
            {
                // Inserted at index 0, so the mode control comes first among gridEchogram's
                // children and is drawn beneath later ones.
                gridEchogram.Children.Insert(0, _modeControl);
                IComponentRunControl irunControl = _modeControl as IComponentRunControl;
                int result;
                IParameterProviderDN provider = _modeControl as IParameterProviderDN;

                if (provider != null)
                {
                    // The mode control gets this window as its Parent parameter before it loads
                    // its own configuration.
                    provider.SetParameter_r("Parent", this, out result);
                }

                if (irunControl == null)
                {
                    // A mode control without the run-control interface may still have one on its
                    // DataContext, and that object is then configured and driven instead.
                    irunControl = _modeControl.DataContext as IComponentRunControl;
                }

                if (irunControl != null)
                {
                    irunControl.LoadConfiguration(myStg);
                    _objectInfoControls.Add(new RunControlWrapper(null, irunControl));
                }
            }
            myStg.LeaveKey();

            // Add objects used by enumerator for persist state
            _enumObjects.Add(_modeControl);
            // These children are listed for enumeration even when they are not run-control
            // entries. The top and bottom bars are persisted separately in LoadState_r and
            // SaveState_r.
            _enumObjects.Add(_topBar);
            _enumObjects.Add(_bottomBar);
            _enumObjects.Add(this.replayLine);
            _enumObjects.Add(MenuSystem);

            return true;
        }

        /// <summary>
        /// Stores the integrator and initialises logging, messages and engineering units. It loads
        /// the bars and the menu from the XML nodes taken during configuration, sets the snapshot
        /// folder and registers for skin, language, data-source and key events. Any exception,
        /// including a failed cast of the integrator to IComponentContainer or IInstallationInfo2,
        /// is logged and makes it return false.
        /// </summary>
        public bool AcquireServices(IServiceProvider integrator)
        {
            if (integrator == null)
            {
                throw new NullReferenceException("Input is null in Mainframe:AcquireServices");
            }

            try
            {
                Integrator = integrator;

                _componentContainer = (IComponentContainer)Integrator;

                // For usabilty
                ServiceLocator locator = new ServiceLocator(integrator);

                // Logging is set up before anything else here, so the failures caught below can be
                // reported.
                MsgLog.Initialize(LocateService<IStatusMessageSink3>());
                MessageUtilities.Initialize(LocateService<IStatusMessageLogger>());
                EngineeringUnitHelper.Initialize(integrator);

                _topBar.Load(_nodeTopLine, locator);

                // Get the snapshot directory
                IInstallationInfo2 ii2 = (IInstallationInfo2)integrator;
                // Falls back to the installation root when the application data root is empty. The
                // folder is then that root, a backslash and _screenDumpFolder.
                string appRoot = ii2.ApplicationDataRootCatalog;
                if (appRoot.Length == 0)
                {
                    appRoot = ii2.InstallationRootCatalog;
                }

                string dumpDir = appRoot + "\\" + _screenDumpFolder;
                int result;
                // Uses this window's SetParameter_r rather than the provider, so the SnapShot
                // object gets the folder as well as the stored parameter.
                SetParameter_r("SnapShotFolder", dumpDir, out result);

                _debugManager = LocateService<IDebugManager>();

                // Fetch skin manager and add us as skin observer
                _skinManager = LocateService<ISkinManager>();
                // Skin setup happens only with a skin manager. SetSkin dereferences it and would
                // fail without one.
                if (_skinManager != null)
                {
                    _skinManager.Advice(this);
                    if (_systemCursor != null)
                    {
                        _systemCursor.MakeSkinSubscription(_skinManager);
                    }
                    SetSkin();
                }

                // Fetch language manager and add us as language observer
                _languageManager = LocateService<ILanguageManager>();

                if (_languageManager != null)
                {
                    _languageManager.Advice(this);
                }

                foreach (ISkinUser user in _skinUsers)
                {
                    // Initialize skinned windows
                    user.InitializeSkin(_skinManager);
                }
                // The menu system and the bottom bar load after the skin and language
                // registrations, using the nodes read in LoadConfiguration.
                MenuSystem.Load(this._nodeMenuControl, locator);
                _bottomBar.Load(this._nodeBottomLine, locator);

                // Initialize run-time components
                foreach (RunControlWrapper runtimeControl in _objectInfoControls)
                {
                    // Each run-control entry receives the same integrator, in list order.
                    runtimeControl.AcquireServices(Integrator);
                }

                // Set the range source to start internally
                NotifyActiveSourceChanged("Local");

                // Remote command management to get info from CIL menus to our widgets
                IDataSourceManager remoteCommandManager = locator.LocateService(typeof(IDataSourceManager)) as IDataSourceManager;
                // Registering as data-source observer lets later source changes reach
                // NotifyActiveSourceChanged, which has just subscribed to the local source.
                if (remoteCommandManager != null)
                {
                    remoteCommandManager.AddDataSourceObserver(this);
                }

                // Register for main window event
                Application.Current.MainWindow.KeyDown += MainWindow_KeyDown;
            }
            catch (Exception e)
            {
                // The final argument differs from the one in SetParameter_r's log call, and the
                // method then reports failure.
                MsgLog.LogExMessage("MainFrame: Exception in AcquireServices: ", e, MessageType.Error, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the run-control entries, then applies the pinned menu layout, sets the title and
        /// shows the window. Any exception is logged and returns false.
        /// </summary>
        bool IComponentRunControl.Start()
        {
            try
            {
                // Start all run-time objects
                if (_windowManagerStateStorage != null)
                {
                    // The launcher gets a "FormLauncher" clone of the stored window-manager state,
                    // and no reference to it is kept here.
                    new FormLauncher(Integrator, _windowManagerStateStorage.Clone("FormLauncher"));
                }

                // Each entry's Start is called in the order LoadConfiguration added them.
                foreach (RunControlWrapper runtimeObj in _objectInfoControls)
                {
                    runtimeObj.Start();
                }

                // The menu layout is applied only after LoadState_r may have changed the pinned
                // and right-side values.
                SetMenuOn(_menuPinned.Value);
                Title = ApplicationProperties.ApplicationName;
                Show();
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("MainFrame: Exception in Start: ", e, MessageType.Error, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards Stop to every run-control entry in list order and reports success without
        /// checking their results.
        /// </summary>
        bool IComponentRunControl.Stop()
        {
            foreach (RunControlWrapper runtimeObj in _objectInfoControls)
            {
                runtimeObj.Stop();
            }
            return true;
        }

        /// <summary>
        /// Forwards ReleaseServices to every entry in list order. Subscriptions made in
        /// AcquireServices are not touched here.
        /// </summary>
        bool IComponentRunControl.ReleaseServices()
        {
            foreach (RunControlWrapper runtimeObj in _objectInfoControls)
            {
                runtimeObj.ReleaseServices();
            }
            return true;
        }
        #endregion

        /// <summary>
        /// A null value changes nothing. A non-string value becomes null through as and hides the
        /// replay line like any value other than "Replay".
        /// </summary>
        private void ParameterOperationModeValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.parameterValue == null)
            {
                return;
            }

            switch (args.parameterValue as string)
            {
                case "Replay":
                    ShowReplayLine(true);
                    break;
                default:
                    ShowReplayLine(false);
                    break;
            }
        }

        #region IParameterProvider members - Delegate implementation

        public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
        {
            _paramProv.SetParameterAttribute_r(parameterName, attributeName, attributeValue, out result);
        }

        public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
        {
            _paramProv.SerializeParameterInfo_r(parameterName, storage, out result);
        }

        public void GetParameter_r(string parameterName, out object parameterValue, out int result)
        {
            _paramProv.GetParameter_r(parameterName, out parameterValue, out result);
        }

        public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
        {
            _paramProv.SubscribeEx1_r(parameterName, notificationCallback, out cookie, out parameterValue, out result);
        }

        public void GetNextParameter_r(out string parameterName, out int result)
        {
            _paramProv.GetNextParameter_r(out parameterName, out result);
        }

        public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
        {
            _paramProv.SetParameterByTime_r(parameterName, parameterValue, time, out result);
        }

        public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
        {
            _paramProv.CloseSubscriptionEx_r(parameterName, cookie, out result);
        }

        public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
        {
            _paramProv.GetParameterAttribute_r(parameterName, attributeName, out attribute, out result);
        }

        public void GetParameterCount_r(out int count, out int result)
        {
            _paramProv.GetParameterCount_r(out count, out result);
        }

        public void EnumParameters_r(out object enumerator, out int result)
        {
            _paramProv.EnumParameters_r(out enumerator, out result);
        }

        public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
        {
            _paramProv.GetParameterByTime_r(parameterName, time, out parameterValue, out result);
        }

        public void FindParameter_r(string parameterName, out object parameter, out int result)
        {
            _paramProv.FindParameter_r(parameterName, out parameter, out result);
        }

        /// <summary>
        /// Most names go straight to the provider after some side effects. ModeList rebuilds the
        /// mode tabs, SnapShotFolder retargets snapshots, and MenuRight and MenuPinned relayout the
        /// menu. CreateSnapShot and OpenSnapShotFolder only trigger their action and return 0
        /// without storing anything. Any exception gives result -3.
        /// </summary>
        public void SetParameter_r(string parameterName, object parameterValue, out int result)
        {
            try
            {
                //If being sent a mode list, use this code
                if (parameterName == "ModeList")
                {
                    CreateModeTabs(parameterValue);
                }

                if (parameterName == "CreateSnapShot")
                {
                    MakeSnapshot();
                    result = 0;
                    return;
                }

                if (parameterName == "OpenSnapShotFolder")
                {
                    OpenSnapShotFolder();
                    result = 0;
                    return;
                }

                if (parameterName == "SnapShotFolder" && _snapShot != null)
                {
                    _snapShot.Folder = Convert.ToString(parameterValue);
                }

                if (parameterName == "MenuRight")
                {
                    // The value must be a boxed Int32, where non-zero means right. A boxed bool or
                    // other type throws in the cast and yields -3.
                    SetMenuRight((Int32)parameterValue != 0);
                }

                if (parameterName == "MenuPinned")
                {
                    // Updates the pinned field before SetMenuOn, because SetMenuRight reads it to
                    // decide the column width.
                    bool pinned = (Int32)parameterValue != 0;
                    _menuPinned.Value = pinned;
                    SetMenuOn(pinned);
                }

                _paramProv.SetParameter_r(parameterName, parameterValue, out result);
            }
            catch (Exception ex)
            {
                MsgLog.LogExMessage("Exception setting " + parameterName + " parameter", ex, MessageType.Error, false);
                // -3 is the failure status that this method, LoadState_r and SaveState_r all use.
                result = -3;
            }
        }

        public void SubscribeEx_r(string parameterName, object notificationCallback, Int32 cookie, out int result)
        {
            _paramProv.SubscribeEx_r(parameterName, notificationCallback, cookie, out result);
        }

        public void GetFirstParameter_r(out string parameterName, out int result)
        {
            _paramProv.GetFirstParameter_r(out parameterName, out result);
        }

        public void GetErrorInformation(out string info)
        {
            _paramProv.GetErrorInformation(out info);
        }

        #endregion

        #region ILanguageUser
        /// <summary>
        /// Language changes need no work in this window.
        /// </summary>
        public void OnLanguageChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region IPersistState inteface

        /// <summary>
        /// Bit 1 of persistStateFlag selects a default load, where each run-control entry reads its
        /// key under the default root. Otherwise the window state, the menu flags and the entries
        /// are loaded from the given storage. In both branches the top bar, bottom bar and window
        /// properties then load, and result ends as the value from the last of them.
        /// </summary>
        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = 0;
            try
            {
                if ((1 & persistStateFlag) != 0)
                {
                    // If Default load expects an XMLnode input
                    _rootDefaultState = new ParamStg(pUnkStateContext);

                    // Passes the running status from one entry's load into the next, so each load
                    // sees the result of the one before it.
                    Func<int, RunControlWrapper, int> loadControlState =
                            (current, control) =>
                            {
                                return PersistStateUtil.LoadPersistState(_rootDefaultState.OpenKey(control.Name),
                                                              control.Control,
                                                              persistStateFlag,
                                                              pIUnkClientsEnum,
                                                              current);
                            };

                    _objectInfoControls.Aggregate(result, loadControlState);

                    //Call LoadState_r() on the objects which are not RunControls
                    ((IPersistStateDN)_topBar).LoadState_r(_rootDefaultState.OpenKey(((IObjectInfo)_topBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                    ((IPersistStateDN)_bottomBar).LoadState_r(_rootDefaultState.OpenKey(((IObjectInfo)_bottomBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                    _windowProperties.LoadState_r(_rootDefaultState.OpenKey(_windowProperties.Name), persistStateFlag, pIUnkClientsEnum, out result);
                }
                else
                {
                    // If not Default load expects an structured parameter interface as input
                    _rootState = new ParamStg(pUnkStateContext);

                    _windowManagerStateStorage = _rootState;

                    _normalizedWindowPosition.LoadState(_rootState);
                    // A missing WindowState key gives Maximized. The normal-state position was
                    // loaded just above and is applied only if the window comes back in the Normal
                    // state.
                    WindowState = (WindowState)_rootState.GetLongValue("WindowState", (int)WindowState.Maximized);

                    // If the window is normalized, apply normalized position
                    if (WindowState == WindowState.Normal)
                    {
                        _normalizedWindowPosition.LoadPosition();
                    }

                    // These are booleans written by SaveState_r under the keys MenuPosition and
                    // MenuOn. Start applies them when it calls SetMenuOn.
                    _menuRight.Value = _rootState.GetBoolValue("MenuPosition", _menuRight.Value);
                    _menuPinned.Value = _rootState.GetBoolValue("MenuOn", _menuPinned.Value);

                    // Load RunControl objects
                    foreach (RunControlWrapper runtimeControl in _objectInfoControls)
                    {
                        // A named entry loads from a child key of the same name. An unnamed one
                        // uses the whole context, and named entries are skipped when the context
                        // is not IStructuredParameterStorage2 or the key cannot be opened.
                        string name = runtimeControl.Name;

                        if (name != null)
                        {
                            IStructuredParameterStorage2 parentStg = pUnkStateContext as IStructuredParameterStorage2;

                            if (parentStg != null)
                            {
                                // Invoke LoadState_r() on object in storage and continue
                                IStructuredParameterStorage2 childStg = parentStg.OpenKey(name) as IStructuredParameterStorage2;

                                if (childStg != null)
                                {
                                    result = PersistStateUtil.LoadPersistState(childStg, runtimeControl.Control, persistStateFlag, pIUnkClientsEnum, result);
                                }                                
                            }
                        }
                        else
                        {
                            result = PersistStateUtil.LoadPersistState(pUnkStateContext, runtimeControl.Control, persistStateFlag, pIUnkClientsEnum, result);
                        }
                    }

                    //Call LoadState_r() on the objects which are not RunControls
                    ((IPersistStateDN)_topBar).LoadState_r(_rootState.OpenKey(((IObjectInfo)_topBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                    ((IPersistStateDN)_bottomBar).LoadState_r(_rootState.OpenKey(((IObjectInfo)_bottomBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                    // The window properties load last, so their status is what the caller
                    // receives.
                    _windowProperties.LoadState_r(_rootState.OpenKey(_windowProperties.Name), persistStateFlag, pIUnkClientsEnum, out result);
                }
            }
            catch (Exception e)
            {
                result = -3;
                MsgLog.LogDebugMessage("MainFrame: Exception in LoadState: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the menu flags, the normal-state position and the window state, then each
        /// run-control entry under its own key or the whole context, then the bars and window
        /// properties. Like LoadState_r, result ends as the last call's value, or -3 after an
        /// exception.
        /// </summary>
        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = 0;

            try
            {
                _rootState = new ParamStg(pUnkStateContext);

                _rootState.SetBoolValue("MenuOn", _menuPinned.Value);
                _rootState.SetBoolValue("MenuPosition", _menuRight.Value);
                _normalizedWindowPosition.SaveState(_rootState);
                // Stored as an integer and cast back to WindowState in LoadState_r.
                _rootState.SetLongValue("WindowState", (int)WindowState);

                // Invoke PersistState on all run-time objects
                foreach (RunControlWrapper runtimeControl in this._objectInfoControls)
                {
                    string name = runtimeControl.Name;

                    if (name != null)
                    {
                        IStructuredParameterStorage2 parentStg = pUnkStateContext as IStructuredParameterStorage2;

                        if (parentStg != null)
                        {
                            // Invoke SaveState_r() on object in storage and continue
                            IStructuredParameterStorage2 childStg = parentStg.OpenKey(name) as IStructuredParameterStorage2;

                            if (childStg != null)
                            {
                                // The same naming rule as loading applies, so each entry saves to
                                // the key it will be loaded from.
                                result = PersistStateUtil.SavePersistState(childStg, runtimeControl.Control, persistStateFlag, pIUnkClientsEnum, result);
                            }
                        }
                    }
                    else
                    {
                        result = PersistStateUtil.SavePersistState(pUnkStateContext, runtimeControl.Control, persistStateFlag, pIUnkClientsEnum, result);
                    }
                }

                //Call SaveState_r() on the objects which are not RunControls
                ((IPersistStateDN)_topBar).SaveState_r(_rootState.OpenKey(((IObjectInfo)_topBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                ((IPersistStateDN)_bottomBar).SaveState_r(_rootState.OpenKey(((IObjectInfo)_bottomBar).Name), persistStateFlag, pIUnkClientsEnum, out result);
                _windowProperties.SaveState_r(_rootState.OpenKey(_windowProperties.Name), persistStateFlag, pIUnkClientsEnum, out result);
            }
            catch (Exception e)
            {
                result = -3;
                MsgLog.LogDebugMessage("MainFrame: Exception in SaveState:" + e.Message);
            }
        }
        #endregion

        #region ISkinUser
        public void InitializeSkin(ISkinManager skinManager)
        {
        }

        public void OnSkinChanged(object sender, EventArgs e)
        {
            SetSkin();
        }

        /// <summary>
        /// Copies the skin manager's background colour into the window properties' brush. It is
        /// called after registering with the skin manager and on every skin change.
        /// </summary>
        private void SetSkin()
        {
            _windowProperties.BackgroundBrush = new SolidColorBrush(ConvertToWpfColor(((ISkinBase)_skinManager).BackgroundColor));
        }

        /// <summary>
        /// Copies the four 8-bit channels of a System.Drawing colour into a WPF colour unchanged,
        /// e.g. A=255, R=0, G=128, B=255 stays the same.
        /// </summary>
        private static Color ConvertToWpfColor(System.Drawing.Color oldColor)
        {
            return new Color
                              {
                                  R = oldColor.R, 
                                  G = oldColor.G, 
                                  B = oldColor.B, 
                                  A = oldColor.A
                              };
        }
        #endregion
        public ITopBar TopBar
        {
            get
            {
                return _topBar as ITopBar;
            }
        }

        public IMenuSystem MenuSystem
        {
            get { return _menuSystem; }
        }

        /// <summary>
        /// Callers post layout work through this dispatcher, because only the window's own thread
        /// may touch its elements.
        /// </summary>
        public Dispatcher MainWindowDispatcher
        {
            get { return Dispatcher; }
        }

        public string EncPath
        {
            get { return _encPath; }
            private set
            {
                _encPath = value;
            }
        }
        /// <summary>
        /// The first call creates the proxy set on the parameter server and adds the operation-mode
        /// proxy with its change handler, so the handler is attached once. Later calls drop the
        /// current subscription if the set is valid, then every call subscribes to the named
        /// source. Failures are logged as debug messages.
        /// </summary>
        public void NotifyActiveSourceChanged(string bstrServerApplication)
        {
            try
            {
                if (_paramSet == null)
                {
                    //First time setup of parameter proxies
                    _paramSet = new ParameterProxySet(LocateService<IParameterServerDN>());

                    //Note - in general, for dynamic advisory, Initialize() may need
                    //to be called again when the active source changes, otherwise the live
                    //local proxies will not be updated.
                    _paramSet.Add(_parameterOperationMode.Initialize("OperationControl/MainOperation"));
                    _parameterOperationMode.ValueChangeEvent += ParameterOperationModeValueChangeEvent;
                }
                else if (_paramSet.IsValid())
                {
                    _paramSet.Unsubscribe();
                }

                _paramSet.Subscribe(bstrServerApplication);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Failed in MenuManager.NotifyActiveSourceChanged: " + e);
            }
        }
    }
}
