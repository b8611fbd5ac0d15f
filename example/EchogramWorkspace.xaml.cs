/*
 * The workspace keeps its one parameter, SelectedMode, in a private ParameterProvider and passes
 * every parameter-interface call straight to it, apart from setting Parent. A change to any
 * parameter of that provider redraws the pane's title and text from the current mode, and shows
 * the pane again. Of the run-control calls, only AcquireServices does any work: it stores the
 * integrator. That integrator goes, together with the storage that LoadState_r keeps, to each
 * dialog the pane's Configure button opens, so a dialog opened before a state load gets null
 * storage. The pane's own state is loaded and saved under the SamplePane key of the state context.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.ScreenManagement.WindowManager.Example
{
    /// <summary>
    /// Stand-in for the echogram workspace that Config.xml's WindowType names: it draws no echogram.
    /// Given its Parent, it sends the parent its ModeList; SelectedMode picks the mode that its one
    /// sample pane shows. The pane's Configure button opens the sample dialog.
    /// </summary>
    public partial class EchogramWorkspace : IParameterProviderDN, IComponentRunControl, IPersistStateDN
    {
        /// <summary>
        /// The order of this list matters: Modes[0] is the default of SelectedMode. The field is
        /// static, so every instance shares it.
        /// </summary>
        private static readonly List<string> Modes = new List<string> { "Echogram", "Scope" };

        /// <summary>
        /// ParameterChanged on this provider drives ShowMode, so any value set through
        /// SetParameter_r or SetParameterByTime_r redraws the pane.
        /// </summary>
        private readonly ParameterProvider _parameters = new ParameterProvider();
        private readonly StringParameter _selectedMode = new StringParameter();
        /// <summary>
        /// Stays null until AcquireServices runs, and is passed as it is to each sample dialog.
        /// </summary>
        private IServiceProvider _integrator;
        /// <summary>
        /// Only LoadState_r sets this, and only when it is given a state context.
        /// </summary>
        private IHierarchicalParameterStg _dialogStorage;

        public EchogramWorkspace()
        {
            // Must come first: it creates pane and paneText from the XAML, and the lines below use
            // both.
            InitializeComponent();
            // Registers SelectedMode with Modes[0], "Echogram", as its starting value.
            _parameters.Add(_selectedMode.Initialize("SelectedMode", "The mode shown", Modes[0]));
            // The handler ignores which parameter changed and always re-reads SelectedMode.
            _parameters.ParameterChanged += (sender, args) => ShowMode();
            // Closing only collapses the pane. SaveState_r then skips it, and the next ShowMode
            // makes it visible again.
            pane.OnClosePane += closed => closed.Visibility = Visibility.Collapsed;
            pane.OnReArrangePane += docked => docked.Position = new Point(0, 0);
            pane.OnConfigurePane += OpenSampleDialog;
            // LayOutPane unsubscribes itself, so only the first Loaded event places the pane.
            Loaded += LayOutPane;
            // Shows the default mode at once: the title reads "Echogram" and the text "The
            // Echogram mode." before any parameter is set.
            ShowMode();
        }

        /// <summary>
        /// Lays the pane out once, at a plain starting place. After a state load the pane skips this
        /// one place, so the stored one stays.
        /// </summary>
        private void LayOutPane(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when the element is re-attached.
            // Unsubscribing here stops a later Loaded from moving the pane again.
            Loaded -= LayOutPane;
            pane.Position = new Point(0, 0);
        }

        private void ShowMode()
        {
            pane.Title = _selectedMode.Value;
            paneText.Text = "The " + _selectedMode.Value + " mode.";
            // Setting any mode also re-shows a pane that was closed before.
            pane.Visibility = Visibility.Visible;
        }

        private void OpenSampleDialog(PaneViewBase configured)
        {
            // Each Configure click builds a new dialog over the pane that raised the event.
            SampleDialog dialog = new SampleDialog(configured);
            // Passes the integrator and dialog storage as they are at this moment; either may
            // still be null.
            dialog.Initialize(_integrator, _dialogStorage, null);
            dialog.Activate(0);
        }

        public void SetParameter_r(string parameterName, object parameterValue, out int result)
        {
            // Parent is not a parameter of the provider. It is handled here and never stored, so
            // GetParameter_r cannot return it.
            if (parameterName == "Parent")
            {
                ((IParameterProviderDN)parameterValue).SetParameter_r("ModeList", new List<string>(Modes), out result);
                // Replaces the parent's result, so setting Parent reports 0 whatever the parent
                // answered.
                result = 0;
                return;
            }
            // Every other name, SelectedMode included, goes to the provider. A successful set
            // there raises ParameterChanged and then ShowMode.
            _parameters.SetParameter_r(parameterName, parameterValue, out result);
        }

        public void GetParameter_r(string parameterName, out object parameterValue, out int result)
        {
            _parameters.GetParameter_r(parameterName, out parameterValue, out result);
        }

        public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
        {
            _parameters.SetParameterAttribute_r(parameterName, attributeName, attributeValue, out result);
        }

        public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
        {
            _parameters.SerializeParameterInfo_r(parameterName, storage, out result);
        }

        public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
        {
            _parameters.SubscribeEx1_r(parameterName, notificationCallback, out cookie, out parameterValue, out result);
        }

        public void GetNextParameter_r(out string parameterName, out int result)
        {
            _parameters.GetNextParameter_r(out parameterName, out result);
        }

        public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
        {
            _parameters.SetParameterByTime_r(parameterName, parameterValue, time, out result);
        }

        public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
        {
            _parameters.CloseSubscriptionEx_r(parameterName, cookie, out result);
        }

        public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
        {
            _parameters.GetParameterAttribute_r(parameterName, attributeName, out attribute, out result);
        }

        public void GetParameterCount_r(out int count, out int result)
        {
            _parameters.GetParameterCount_r(out count, out result);
        }

        public void EnumParameters_r(out object enumerator, out int result)
        {
            _parameters.EnumParameters_r(out enumerator, out result);
        }

        public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
        {
            _parameters.GetParameterByTime_r(parameterName, time, out parameterValue, out result);
        }

        public void FindParameter_r(string parameterName, out object parameter, out int result)
        {
            _parameters.FindParameter_r(parameterName, out parameter, out result);
        }

        public void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result)
        {
            _parameters.SubscribeEx_r(parameterName, notificationCallback, cookie, out result);
        }

        public void GetFirstParameter_r(out string parameterName, out int result)
        {
            _parameters.GetFirstParameter_r(out parameterName, out result);
        }

        public void GetErrorInformation(out string info)
        {
            _parameters.GetErrorInformation(out info);
        }

        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            // Ignores the configuration storage and reports success.
            return true;
        }

        public bool AcquireServices(IServiceProvider integrator)
        {
            // Kept only to be handed to the sample dialogs.
            _integrator = integrator;
            return true;
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool ReleaseServices()
        {
            return true;
        }

        /// <summary>The pane's place lies under SamplePane, the sample dialog's under SampleDialog.</summary>
        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            // With no state context, the call reports 0 and leaves both the dialog storage and the
            // pane as they are.
            result = 0;
            if (pUnkStateContext != null)
            {
                ParamStg state = new ParamStg(pUnkStateContext);
                // The SampleDialog subtree is kept for dialogs opened later, not read now.
                _dialogStorage = state.Clone("SampleDialog");
                // The pane's own result becomes this method's result.
                pane.LoadState_r(state.OpenKey("SamplePane"), persistStateFlag, pIUnkClientsEnum, out result);
            }
        }

        /// <summary>A closed pane has no size, so it is not saved and the place saved before stays.</summary>
        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            // A hidden pane writes nothing and the call still reports 0.
            result = 0;
            if (pane.Visibility == Visibility.Visible)
            {
                // Wraps the context in a new ParamStg on each save, and passes the pane's result
                // back as this method's result.
                pane.SaveState_r(new ParamStg(pUnkStateContext).Clone("SamplePane"), persistStateFlag, pIUnkClientsEnum, out result);
            }
        }
    }
}
