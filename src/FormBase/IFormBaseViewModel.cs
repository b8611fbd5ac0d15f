using System;
using System.Windows;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    /// <summary>
    /// The view model that a FormBase2 window shows and that its buttons drive. OnOk and OnCancel
    /// set the dialog result of a modal window; OnClose closes the window.
    /// </summary>
    public interface IFormBaseViewModel
    {
        event EventHandler OnApply;
        event EventHandler OnOk;
        event EventHandler OnCancel;
        event EventHandler OnClose;

        ResizeMode ResizeMode { get; set; }
        string LaunchInfo { get; set; }
        FormPosition InitialPosition { get; set; }

        bool Activate(bool modeless);
        void Initialize(IServiceProvider serviceProvider, IHierarchicalParameterStg storage, object[] otherObjects);
        void Close();
        void Help();
        void Apply();
        void Cancel();
        void OK();
    }
}
