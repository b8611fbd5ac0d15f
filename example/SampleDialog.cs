using System.Windows;
using System.Windows.Controls;

namespace Lornevia.ScreenManagement.WindowManager.Example
{
    /// <summary>
    /// A sample FormBase dialog: renames the pane it configures. OK and Apply accept the name. It is
    /// resizable, so its size is saved with its place.
    /// </summary>
    public class SampleDialog : FormBase.FormBase
    {
        private readonly PaneViewBase _pane;
        private readonly TextBox _title;

        public SampleDialog(PaneViewBase pane)
        {
            _pane = pane;
            Title = "Pane settings";
            ResizeMode = ResizeMode.CanResize;
            Width = 320;
            Height = 200;
            OkButtonVisibility = Visibility.Visible;
            ApplyButtonVisibility = Visibility.Visible;
            CancelButtonVisibility = Visibility.Visible;
            HelpButtonVisibility = Visibility.Visible;
            MinimizeButtonVisibility = Visibility.Visible;
            MaximizeButtonVisibility = Visibility.Visible;

            _title = new TextBox { Text = pane.Title, MinWidth = 200 };
            StackPanel content = new StackPanel();
            content.Children.Add(new TextBlock { Text = "Pane title" });
            content.Children.Add(_title);
            Content = content;
        }

        protected override bool AcceptChanges()
        {
            _pane.Title = _title.Text;
            return false;
        }
    }
}
