// Stand-in for the form and control utilities of the maker's Lornevia.CommonAndInterfaces library,
// which is not to be had. SystemCursor stands in for the replacement of the operating system's
// cursors and FormLauncher for the maker's form launcher: plain, they only keep what they are given.
using System;
using System.Windows;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Forms_and_Control_utilities
{
    public static class ClipboardUtil
    {
        /// <summary>Copies the type and name of the nearest named element at or above the source.</summary>
        public static void CopyNearestWpfSosElement(object source)
        {
            FrameworkElement element = source as FrameworkElement;
            while (element != null && string.IsNullOrEmpty(element.Name))
            {
                element = element.Parent as FrameworkElement ?? element.TemplatedParent as FrameworkElement;
            }
            if (element != null)
            {
                Clipboard.SetText(element.GetType().FullName + " " + element.Name);
            }
        }
    }

    public class SystemCursor
    {
        public enum SkinType
        {
            Default
        }

        public SkinType? CurrentSkin { get; private set; }
        public ISkinManager SkinManager { get; private set; }

        public void SetSystemCursor(SkinType skinType)
        {
            CurrentSkin = skinType;
        }

        public void ResetSystemCursor()
        {
            CurrentSkin = null;
        }

        public void MakeSkinSubscription(ISkinManager skinManager)
        {
            SkinManager = skinManager;
        }
    }

    /// <summary>
    /// Remembers a window's bounds in the Normal state, re-applies them, and keeps them in a
    /// storage under Left, Top, Width and Height.
    /// </summary>
    public class WindowPosition
    {
        private readonly Window _window;
        private Rect _bounds = Rect.Empty;

        public WindowPosition(Window window)
        {
            _window = window;
        }

        public void SavePosition()
        {
            if (_window.WindowState == WindowState.Normal)
            {
                _bounds = new Rect(_window.Left, _window.Top, _window.ActualWidth, _window.ActualHeight);
            }
        }

        public void LoadPosition()
        {
            if (!_bounds.IsEmpty)
            {
                _window.Left = _bounds.Left;
                _window.Top = _bounds.Top;
                _window.Width = _bounds.Width;
                _window.Height = _bounds.Height;
            }
        }

        public void LoadState(ParamStg storage)
        {
            double width = storage.GetDoubleValue("Width", -1);
            if (width >= 0)
            {
                _bounds = new Rect(storage.GetDoubleValue("Left", 0), storage.GetDoubleValue("Top", 0), width, storage.GetDoubleValue("Height", 0));
            }
        }

        public void SaveState(ParamStg storage)
        {
            if (!_bounds.IsEmpty)
            {
                storage.SetDoubleValue("Left", _bounds.Left);
                storage.SetDoubleValue("Top", _bounds.Top);
                storage.SetDoubleValue("Width", _bounds.Width);
                storage.SetDoubleValue("Height", _bounds.Height);
            }
        }
    }

    public class FormLauncher
    {
        public FormLauncher(IServiceProvider serviceProvider, IHierarchicalParameterStg storage)
        {
            ServiceProvider = serviceProvider;
            Storage = storage;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public IHierarchicalParameterStg Storage { get; private set; }
    }
}
