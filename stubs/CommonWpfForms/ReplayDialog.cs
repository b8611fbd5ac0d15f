// Stand-in for the maker's replay dialog (CommonWpfForms.dll), which is not to be had: a dialog on the
// window manager's FormBase2, where the user picks the files to replay. OK writes them, ";"-joined, to
// the transceiver manager's ReplayFileList parameter.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Microsoft.Win32;

namespace Lornevia.FormsAndControls
{
    public class ReplayDialogViewModel : FormBaseViewModel
    {
        private readonly StringParameterProxy _replayFileList = new StringParameterProxy();

        public ReplayDialogViewModel()
        {
            Files = new ObservableCollection<string>();
            Files.CollectionChanged += (sender, e) => _replayFileList.SetValue(string.Join(";", Files));
            ApplyButtonVisibility = Visibility.Collapsed;
        }

        public ObservableCollection<string> Files { get; private set; }

        protected override void InitializeParameters()
        {
            FindServer();
            ParameterSet.Add(_replayFileList.Initialize("TransceiverMgr/ReplayFileList"));
            ParameterSet.Subscribe(ServerApplicationPrefix);
            foreach (string file in _replayFileList.GetValue().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Files.Add(file);
            }
        }

        public void AddFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Title = "Replay files" };
            if (dialog.ShowDialog() == true)
            {
                foreach (string file in dialog.FileNames.Except(Files).ToList())
                {
                    Files.Add(file);
                }
            }
        }
    }

    public class ReplayDialog : FormBase2
    {
        public ReplayDialog()
        {
            Title = "Replay files";
            ResizeMode = ResizeMode.CanResize;
            ReplayDialogViewModel viewModel = new ReplayDialogViewModel();
            ViewModel = viewModel;

            ListBox files = new ListBox { ItemsSource = viewModel.Files, MinWidth = 400, MinHeight = 150 };
            Button add = new Button { Content = "Add...", Margin = new Thickness(3), MinWidth = 70 };
            add.Click += (sender, e) => viewModel.AddFiles();
            Button remove = new Button { Content = "Remove", Margin = new Thickness(3), MinWidth = 70 };
            remove.Click += (sender, e) => viewModel.Files.Remove(files.SelectedItem as string);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            DockPanel content = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            content.Children.Add(buttons);
            content.Children.Add(files);
            Content = content;
        }
    }
}
