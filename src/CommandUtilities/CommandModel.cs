using System;
using System.Windows.Input;
using Lornevia.ScreenManagement.WindowManager.FormBase;

namespace Lornevia.ScreenManagement.WindowManager.CommandUtilities
{
    /// <summary>
    /// Base of the dialog button commands: runs the action it is made with. A command can always
    /// execute; WPF asks again whenever it re-evaluates its commands.
    /// </summary>
    public abstract class CommandModel : ICommand
    {
        private readonly Action _execute;

        protected CommandModel(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class OkCommand : CommandModel
    {
        public OkCommand(IFormBaseViewModel viewModel)
            : base(viewModel.OK)
        {
        }
    }

    public class ApplyCommand : CommandModel
    {
        public ApplyCommand(IFormBaseViewModel viewModel)
            : base(viewModel.Apply)
        {
        }
    }

    public class CancelCommand : CommandModel
    {
        public CancelCommand(IFormBaseViewModel viewModel)
            : base(viewModel.Cancel)
        {
        }
    }
}
