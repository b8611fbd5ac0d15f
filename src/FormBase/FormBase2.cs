using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
                   Justification = "Objects are referenced from WPF view definition and will be " + 
                                   "disposed with window object")]
  [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", 
                   Justification = "Objects are referenced from WPF view definition and will be " +
                                   "disposed with window object")]
  [TemplatePart(Name = "BottomGrid", Type = typeof(Grid))]
  [TemplatePart(Name = "PART_MaximizeButton", Type = typeof(Button))]
  [TemplatePart(Name = "PART_NResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
  [TemplatePart(Name = "PART_SResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_EResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_WResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_NWResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_NEResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_SWResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_SEResizer", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_TitleBar", Type = typeof(Grid))]
  [TemplatePart(Name = "HelpButton", Type = typeof(Button))]
  [TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
  public class FormBase2 : Window, IForm2, INotifyPropertyChanged, IScreenOpacity
  {
    #region SizingAction enum
    /// <summary>
    /// Enumeration of form sizing actions
    /// </summary>
    public enum SizingAction
    {
      /// <summary>
      /// These values are added to ScSize to pick the edge being dragged, and they match the Win32
      /// WMSZ edge codes. Renumbering them changes which edge moves.
      /// </summary>
      South = 6,
      North = 3,
      East = 2,
      West = 1,
      NorthWest = 4,
      NorthEast = 5,
      SouthEast = 8,
      SouthWest = 7
    }
    #endregion

    /// <summary>
    /// Result
    /// </summary>
    public enum Result
    {
      Ok,
      Cancel
    }

    // Used for sizing window by dragging one of the sizing rectangles
    private const Int32 WmSyscommand = 274;
    private const Int32 ScSize = 61440;

    #region IForm2 Members

    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

    #region Fields
    /// <summary>
    /// Indicates if titlebar minimizebutton is visible 
    /// </summary>
    private Visibility _minimizeButtonVisibility = Visibility.Collapsed;
    /// <summary>
    /// Indicates if titlebar maximizebutton is visible 
    /// </summary>
    private Visibility _maximizeButtonVisibility = Visibility.Collapsed;
    /// <summary>
    /// Helper giving access to the window handle
    /// </summary>
    private WindowInteropHelper _interopHelper;

    /// <summary>
    /// Reference to close button if available in form layout
    /// (Initialized from view definition and released when window closes)
    /// </summary>
    private Button _closeButton;
    /// <summary>
    /// Reference to minimize button if available in form layout
    /// </summary>
    private Button _minimizeButton;
    /// <summary>
    /// Reference to maximize button if available in form layout
    /// </summary>
    private Button _normalizeMaximizeButton;

    // These fields hold default(Visibility), which is Visible. So the close and help buttons show
    // by default, while minimize and maximize start Collapsed.
    private Visibility _closeButtonVisibility;
    private Button _helpButton;

    private ButtonBuilder _helpButtonBuilder;
    private ButtonBuilder _closeButtonBuilder;
    private ButtonBuilder _minimizeButtonBuilder;
    private ButtonBuilder _normalizeMaximizeButtonBuilder;
    /// <summary>
    /// Indicates if titlebar help button is visible
    /// </summary>
    private Visibility _helpButtonVisibility;
    /// <summary>
    /// Screen Curtain opacity value
    /// </summary>
    private Double _screenCurtainOpacity;
    /// <summary>
    /// Set when window launched as modeless
    /// </summary>
    private Boolean _isModeless;

    /// <summary>
    /// Service provider given on initialization
    /// </summary>
    private IServiceProvider _serviceProvider;

    #endregion

    #region ctor
    /// <summary>
    /// Class constructor
    /// </summary>
    public FormBase2()
    {
    }

    /// <summary>
    /// Static constructor
    /// </summary>
    static FormBase2()
    {
      // This makes the theme style keyed on FormBase2 supply the template, and that template must
      // carry the PART_ names looked up below.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(FormBase2),
                                               new FrameworkPropertyMetadata(typeof(FormBase2)));
    }
    #endregion

    #region Properties

    /// <summary>
    /// Title height dependent on screen resolution.   
    /// </summary>
    public Double TitleHeight
    {
      get
      {
        return _titleHeight;
      }
      set
      {
        _titleHeight = value;
        // This notifies the container grid, which binds to the window itself.
        Notify("TitleHeight");
      }
    }

    // This value is used only until OnApplyTemplate replaces it with a screen-dependent height.
    private Double _titleHeight = 35;

    /// <summary>
    /// Screen curtain opacity dependent if modal or modeless
    /// </summary>
    public Double ScreenCurtainOpacity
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
    #endregion

    #region Overriden methods
    /// <summary>
    /// Called by framework when all children have been initialized (we hook up to
    /// any standard buttons in the form view, like close, minimize, maximize and resizing rectangles.
    /// </summary>
    public override void  OnApplyTemplate()
    {
      base.OnApplyTemplate();
      
      // Initialize window handle
      _interopHelper = new WindowInteropHelper(this);

      // The container grid is cleared here and rebound to the window at the end of this method.
      // Its bindings then resolve against this window's own properties, such as TitleHeight, and
      // not against the view model held in the window DataContext.
      Grid grid = GetChildControl("PART_WindowContainer") as Grid;
      if (grid != null)
      {
        grid.DataContext = null;
      }

      // Attach to visual tree elements (from view definition)
      AttachToVisualTree();

      // This replaces the default of 35. It must come before the builders below, because they take
      // their size from TitleHeight.
      TitleHeight = WpfScreenMeasure.Dimension(0.025);

      // Adjust icons to screen resolution
      _helpButtonBuilder = new ButtonBuilder(_serviceProvider,
                                             _helpButton,
                                             TitleHeight,
                                             "FormIconHelpNormal",
                                             "FormIconHelpDisabled",
                                             1.0);

      _closeButtonBuilder = new ButtonBuilder(_serviceProvider,
                                              _closeButton,
                                              TitleHeight,
                                              "FormIconCloseNormal",
                                              "FormIconCloseDisabled",
                                              1.0);

      _minimizeButtonBuilder = new ButtonBuilder(_serviceProvider,
                                                 _minimizeButton,
                                                 TitleHeight,
                                                 "FormIconMinimizeNormal",
                                                 "FormIconMinimizeDisabled",
                                                 1.0);

      _normalizeMaximizeButtonBuilder = new ButtonBuilder(_serviceProvider,
                                                          _normalizeMaximizeButton,
                                                          TitleHeight,
                                                          new IconSet("maximize",
                                                                      "FormIconMaximizeNormal",
                                                                      "FormIconMaximizeDisabled"),
                                                          new IconSet("normalize",
                                                                      "FormIconNormalizeNormal",
                                                                      "FormIconNormalizeDisabled"),
                                                          1.0);

      if (grid != null)
      {
        // This is done last, after TitleHeight and the button builders are set up, so the
        // container's bindings read the final values.
        grid.DataContext = this;
      }
    }

    /// <summary>
    /// Hooks up to any standard buttons in the form view, like close, minimize, maximize and resizing rectangles.  
    /// </summary>
    private void AttachToVisualTree()
    {

      // Attach to close button if in view definition
      _closeButton = GetChildControl("PART_CloseButton") as Button;
      if (_closeButton != null)
      {
        // Release any datacontext to make sure no bindings on xaml (by ECS3000ScreenRC) affects this 
        _closeButton.DataContext = null;
        // The setter may have run before the template existed, in which case only the field was
        // stored. The stored visibility is applied to the button here.
        _closeButton.Visibility = _closeButtonVisibility;

        _closeButton.Click += OnCloseButtonClick;

      }
      
      // Attach to minimize button if in view definition
      _minimizeButton = GetChildControl("PART_MinimizeButton") as Button;
      if (_minimizeButton != null)
      {
        // Release any datacontext to make sure no bindings on xaml (by ECS3000ScreenRC) affects this 
        _minimizeButton.DataContext = null;
        _minimizeButton.Visibility = _minimizeButtonVisibility;

        _minimizeButton.Click += OnMinimizeButtonClick;
      }

      // Attach to maximize button if in view definition
      _normalizeMaximizeButton = GetChildControl("PART_MaximizeButton") as Button;
      if (_normalizeMaximizeButton != null)
      {
        // Release any datacontext to make sure no bindings on xaml (by ECS3000ScreenRC) affects this 
        _normalizeMaximizeButton.DataContext = null;
        _normalizeMaximizeButton.Visibility = _maximizeButtonVisibility;

        _normalizeMaximizeButton.Click += OnMaximizeButtonClick;
      }

      // Hook up to any standard window resizing rectangles if available in view definition
      if (ResizeMode != ResizeMode.NoResize)
      {
        Rectangle rectangle = GetChildControl("PART_SResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeSouth;
        }

        rectangle = GetChildControl("PART_NResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeNorth;
        }

        rectangle = GetChildControl("PART_EResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeEast;
        }

        rectangle = GetChildControl("PART_WResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeWest;
        }

        rectangle = GetChildControl("PART_SEResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeSouthEast;
        }

        rectangle = GetChildControl("PART_SWResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeSouthWest;
        }

        rectangle = GetChildControl("PART_NEResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeNorthEast;
        }

        rectangle = GetChildControl("PART_NWResizer") as Rectangle;
        if (rectangle != null)
        {
          rectangle.MouseDown += OnSizeNorthWest;

        }
      }

      // Hook up to titlebar if avaiable in view definition.  If so, the window can be dragged
      Grid titleBar = GetChildControl("PART_TitleBar") as Grid;
      if (titleBar != null)
      {

        titleBar.DataContext = null;

        titleBar.MouseLeftButtonDown += OnTitleBarMouseDown;
      }

      _helpButton = GetChildControl("HelpButton") as Button;
      if (_helpButton != null)
      {
        _helpButton.DataContext = null;
        _helpButton.Visibility = _helpButtonVisibility;

        _helpButton.Click += HelpButtonClick;
      }
      
    }

    // The value is always stored in the field, so it survives until the template is applied. It is
    // pushed to the button only once the button exists.
    private static void SetVisibility(ref Button button, ref Visibility buttonVisibility, Visibility value)
    {
      buttonVisibility = value;
      if (button != null)
      {
        button.Visibility = buttonVisibility;
      }
    }

    // Once the button exists, its current visibility is the source of truth and is copied back
    // into the field. Before that, the stored value is returned.
    private static Visibility GetVisibility(UIElement button, ref Visibility buttonVisibility)
    {
      if (button != null)
      {
        buttonVisibility = button.Visibility;
      }

      return buttonVisibility;
    }

    /// <summary>
    /// Set and gets the titlebar close button visibility
    /// </summary>
    public Visibility CloseButtonVisibility
    {
      get
      {
        return GetVisibility(_closeButton, ref _closeButtonVisibility);
      }
      set
      {
        SetVisibility(ref _closeButton, ref _closeButtonVisibility, value);
      }
    }

    /// <summary>
    /// Set and gets the titlebar minimize button visibility
    /// </summary>
    public Visibility MinimizeButtonVisibility
    {
      get
      {
        return GetVisibility(_minimizeButton, ref _minimizeButtonVisibility);
      }
      set
      {
        SetVisibility(ref _minimizeButton, ref _minimizeButtonVisibility, value);
      }
    }

    /// <summary>
    /// Set and gets the titlebar maximize button visibility
    /// </summary>
    public Visibility MaximizeButtonVisibility
    {
      get
      {
        return GetVisibility(_normalizeMaximizeButton, ref _maximizeButtonVisibility);
      }
      set
      {
        SetVisibility(ref _normalizeMaximizeButton, ref _maximizeButtonVisibility, value);
      }
    }

    /// <summary>
    /// Set and gets the titlebar help button visibility
    /// </summary>
    public Visibility HelpButtonVisibility
    {
      get
      {
         return GetVisibility(_helpButton, ref _helpButtonVisibility);
      }
      set
      {
        SetVisibility(ref _helpButton, ref _helpButtonVisibility, value);
      }
    }
    #endregion

    #region Button event handlers  (titlebar close, maximize, minimize)

    /// <summary>
    /// Executed upon user selecting help form button.
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void HelpButtonClick(Object sender, RoutedEventArgs e)
    {
      _viewModel.Help();
    }

    /// <summary>
    /// Executed upon user selecting maximize form button.
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnMaximizeButtonClick(Object sender, RoutedEventArgs e)
    {
      ToggleMaximize();
    }

    /// <summary>
    /// Toggle between window maximize and restore state
    /// </summary>
    private void ToggleMaximize()
    {
      // Minimized also toggles to Maximized, so after this line the state is always Normal or
      // Maximized and one case below always runs.
      WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

      switch (WindowState)
      {
        case WindowState.Normal:
          // The icon shows the action the button will perform next: maximize while normal,
          // normalize while maximized.
          _normalizeMaximizeButtonBuilder.SelectIconSet("maximize");     
          break;
        case WindowState.Maximized:
          _normalizeMaximizeButtonBuilder.SelectIconSet("normalize");
          break;
      }
    }

    /// <summary>
    /// Executed upon user dragging titlebar with mouse
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnTitleBarMouseDown(Object sender, MouseButtonEventArgs e)
    {
      // If form is resizable, ensure that double click should toggle window restore status
      if (ResizeMode != ResizeMode.NoResize && e.ClickCount == 2)
      {
        ToggleMaximize();

        return;
      }

      // DragMove needs the left button to be down. That holds here because the handler is attached
      // to MouseLeftButtonDown.
      DragMove();
    }

    /// <summary>
    /// Executed upon user selecting close form button.
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnCloseButtonClick(Object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Executed upon user selecting minimize form button.
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnMinimizeButtonClick(Object sender, RoutedEventArgs e)
    {
      WindowState = WindowState.Minimized;
    }
    #endregion

    #region Window sizing handlers

    /// <summary>
    /// Executed upon user dragging rectangle on south edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeSouth(Object sender, MouseButtonEventArgs e)
    {
      // The handle is read when the click happens and not cached when the template is applied, so
      // it refers to the live window.
      DragSize(_interopHelper.Handle, SizingAction.South);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on north edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeNorth(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.North);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on east edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeEast(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.East);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on west edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeWest(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.West);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on north-west edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeNorthWest(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.NorthWest);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on north-east edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeNorthEast(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.NorthEast);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on south-east edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeSouthEast(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.SouthEast);
    }

    /// <summary>
    /// Executed upon user dragging rectangle on south-west edge
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Event arguments</param>
    private void OnSizeSouthWest(Object sender, MouseButtonEventArgs e)
    {
      DragSize(_interopHelper.Handle, SizingAction.SouthWest);
    }

    /// <summary>
    /// Posts Win32 API message to start a resizeaction when mouse left button has been pressed
    /// </summary>
    /// <param name="handle">Handle to window</param>
    /// <param name="sizingAction">The resizeaction</param>
    private static void DragSize(IntPtr handle, SizingAction sizingAction)
    {
      // MouseDown fires for any mouse button, so sizing starts only while the left button is down.
      if (Mouse.LeftButton == MouseButtonState.Pressed)
      {
        // WM_SYSCOMMAND with SC_SIZE plus a direction code starts the system sizing loop for that
        // edge. For example, SouthEast (8) gives wParam 61448. SendMessage is synchronous, so this
        // call returns only when the drag ends.
        SendMessage(handle, WmSyscommand, (IntPtr)(ScSize + (Int32)sizingAction), IntPtr.Zero);
        // 0x202 is WM_LBUTTONUP. The system sizing loop takes the real button release, so this one
        // is sent afterwards to keep the window from treating the left button as still held.
        SendMessage(handle, 0x202, IntPtr.Zero, IntPtr.Zero);
      }
    }
    #endregion

    /// <summary>
    /// Retrieves child control from current form view (layout)
    /// </summary>
    /// <param name="ctrlName">Name of child control</param>
    /// <returns>Child control, may be null if control not found</returns>
    private DependencyObject GetChildControl(string ctrlName)
    {
      // GetTemplateChild returns null when no element has this name, so every caller checks for
      // null.
      return GetTemplateChild(ctrlName);
    }

    /// <summary>
    /// Displays window as modeless or modal.   Implementors can extend this method to realize different 
    /// ways of launching form (like BundleWindow against a container control)
    /// </summary>
    /// <returns>Result of operation, true when ok.  Note that modeless always returns true</returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                      MessageId = "0",
                      Justification = "No Flow.  No Null."),]
    protected virtual Boolean DisplayForm()
    {
      // If modeless, show window
      if (_modeless)
      {
        // _isModeless lets the Ok and Cancel handlers avoid setting DialogResult, which WPF allows
        // only on a window shown with ShowDialog.
        _isModeless = true;
        Show();
      }
        // If modal, show as dialog
      else
      {
        _isModeless = false;

        // ShowDialog blocks until the window closes. A null result falls through and is reported
        // as true.
        Boolean? result = ShowDialog();

        if (result != null)
        {
          return (Boolean)result;
        }
      }
      // The modeless path returns true at once, without waiting for the window to close.
      return true;
    }

    /// <summary>
    /// Override in subclass and do resource cleanup 
    /// </summary>
    /// <param name="e">Event argument</param>
    protected override void OnClosing(CancelEventArgs e)
    {
      // base.OnClosing raises Closing first, so the view model is closed only when no Closing
      // handler cancels.
      base.OnClosing(e);

      if (_viewModel != null && !e.Cancel)
      {
        _viewModel.Close();
      }
    }

    /// <summary>
    /// Delegate property
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Reflects that specific property has been changed
    /// </summary>
    /// <param name="propName">Name of property that has been changed</param>
    protected void Notify(String propName)
    {
      // With no subscribers, nothing is raised.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    /// <summary>
    /// Datacontext for the window
    /// </summary>
    public IFormBaseViewModel ViewModel
    {
      get
      {
        return _viewModel;
      }
      set
      {
        // The value is dereferenced below, so it must not be null. ResizeMode is copied only now,
        // so later changes to the window's ResizeMode do not reach the view model.
        _viewModel = value;

        // Datacontext for the dialog window is its own view model.  Note that the content
        // will still use their own different data context
        DataContext = _viewModel;
        // Local bindings, because WPF writes these properties itself with SetValue when the window
        // is moved or resized: a two-way binding from a style would be replaced by that value.
        SetBinding(LeftProperty, new Binding("FormLeft") { Mode = BindingMode.TwoWay });
        SetBinding(TopProperty, new Binding("FormTop") { Mode = BindingMode.TwoWay });
        SetBinding(WidthProperty, new Binding("FormWidth") { Mode = BindingMode.TwoWay });
        SetBinding(HeightProperty, new Binding("FormHeight") { Mode = BindingMode.TwoWay });
        SetBinding(SizeToContentProperty, new Binding("SizeToContent") { Mode = BindingMode.TwoWay });

        _viewModel.ResizeMode = ResizeMode;

        // Listen to changes in the viewmodel
        _viewModel.OnApply += ViewModelOnApply;
        // Each assignment subscribes these handlers on the new view model. Nothing here
        // unsubscribes them from a previous one.
        _viewModel.OnCancel += ViewModelOnCancel;
        _viewModel.OnOk += ViewModelOnOk;
        _viewModel.OnClose += ViewModelOnClose;
      }
    }

    private void ViewModelOnClose(object sender, EventArgs e)
    {
      // Close raises OnClosing, which in turn calls _viewModel.Close().
      Close();
    }

    private void ViewModelOnOk(object sender, EventArgs e)
    {
      if (_isModeless == false)
      {
        // For a modal window, setting DialogResult also closes it and makes ShowDialog return
        // true.
        DialogResult = true;
      }
    }

    private void ViewModelOnCancel(object sender, EventArgs e)
    {
      if (_isModeless == false)
      {
        // This closes the modal window and makes ShowDialog return false, so DisplayForm reports
        // false.
        DialogResult = false;
      }
    }

    private static void ViewModelOnApply(Object sender, System.EventArgs e)
    {
      

    }
    #endregion

    #region IForm Members

    private IFormBaseViewModel _viewModel;

    /// <summary>
    /// Store the launch mode for later use
    /// </summary>
    private Boolean _modeless;

    private ScreenOpacity _screenOpacity;
    // This starts as an empty string rather than null.
    private String _launchInfo = "";

    /// <summary>
    /// Displays and configures window
    /// </summary>
    /// <param name="owner">Owner of window</param>
    /// <param name="modeless">False, window shown a modal.  True window shown as modeless</param>
    /// <returns>Returns true if initialization succeeded and window was shown, otherwise false</returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                     MessageId = "0")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                     MessageId = "owner",
                     Justification = "No Flow.  No Null.")]
    public Boolean Show(Window owner, Boolean modeless)
    {
      // Set Form owner used for modal dialog
      Owner = owner;

      // Store modeless so we keep track how window should be displayed
      // later, i.e. using DisplayWindow, ShowDialog or Bundle
      _modeless = modeless;

      // The short-circuit means the window is never shown if the view model refuses activation.
      // For a modal window this returns only after the dialog closes. ViewModel must be set before
      // this call.
      return _viewModel.Activate(modeless) && DisplayForm();
    }

    /// <summary>
    /// Displays and configures window
    /// </summary>
    /// <param name="modeless">False, window shown a modal.  True window shown as modeless</param>
    /// <returns>Returns true if initialization succeeded and window was shown, otherwise false</returns>
    public Boolean Show(Boolean modeless)
    {
      // Without an owner, a modal dialog is not tied to any parent window.
      return Show(null, modeless);
    }

    /// <summary>
    /// Initialize form data
    /// <param name="serviceProvider">Service provider (not always assigned)</param>
    /// <param name="storage">Storage reference, stream to save between time application has been run (shutdown until next startup</param>
    /// <param name="otherObjects">Array of any other interfaces references being needed by plugging in form to application</param>
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                     MessageId = "2")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                     MessageId = "Lornevia.CommonAndInterfaces.ManagedInterfaces.IHierarchicalParameterStg.GetBinaryValue(System.String,System.IntPtr,System.Int32@)")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
                     Justification = "References are typically not disposed")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults",
                     MessageId = "Lornevia.CommonAndInterfaces.ManagedInterfaces.IHierarchicalParameterStg.SetBinaryValue(System.String,System.IntPtr,System.Int32)",
                     Justification = "Result not evaluated")]
    public void Initialize(IServiceProvider serviceProvider,
                           IHierarchicalParameterStg storage,
                           Object[] otherObjects)
    {
      // Store reference to service provider for use with other services
      _serviceProvider = serviceProvider;

      // Initialize view model subclass
      _viewModel.Initialize(serviceProvider, storage, otherObjects);

      // ViewModel must be assigned before Initialize, because it is dereferenced above. Initialize
      // should also run before the template is applied, so the button builders receive the service
      // provider.
      _screenOpacity = new ScreenOpacity(serviceProvider,
                                         this);
    }

    /// <summary>
    /// Object typically passed as argument in when starting application, which may give hints
    /// of what are we supposed to do on launch
    /// </summary>
    public string LaunchInfo
    {
      get
      {
        return _launchInfo;
      }
      set
      {
        _launchInfo = value;

        // The value reaches the view model only if one is already set. The ViewModel setter does
        // not forward a LaunchInfo that was set earlier.
        if (_viewModel != null)
        {
          _viewModel.LaunchInfo = _launchInfo;
        }

      }
    }
    #endregion
  }
}
