// Stand-in for utilities of the maker's Lornevia.CommonAndInterfaces library, which is not to be had:
// only the members that the window manager calls. ScreenBrightness stands in for the display device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>A named pair of icon resource keys: one for the enabled, one for the disabled button.</summary>
    public class IconSet
    {
        public IconSet(string name, string normalIcon, string disabledIcon)
        {
            Name = name;
            NormalIcon = normalIcon;
            DisabledIcon = disabledIcon;
        }

        public string Name { get; private set; }
        public string NormalIcon { get; private set; }
        public string DisabledIcon { get; private set; }
    }

    /// <summary>
    /// Sizes a button and shows the icon of the selected set whose key is found among the
    /// resources. A null button is allowed: then only the visibility is kept.
    /// </summary>
    public class ButtonBuilder
    {
        private readonly Button _button;
        private readonly List<IconSet> _iconSets = new List<IconSet>();
        private IconSet _iconSet;
        private Visibility _visibility = Visibility.Visible;

        public ButtonBuilder(IServiceProvider serviceProvider, Button button, double size, string normalIcon, string disabledIcon, double scale = 1.0)
            : this(serviceProvider, button, size, new[] { new IconSet("", normalIcon, disabledIcon) }, scale)
        {
        }

        public ButtonBuilder(IServiceProvider serviceProvider, Button button, double size, IconSet first, IconSet second, double scale = 1.0)
            : this(serviceProvider, button, size, new[] { first, second }, scale)
        {
        }

        private ButtonBuilder(IServiceProvider serviceProvider, Button button, double size, IconSet[] iconSets, double scale)
        {
            _button = button;
            _iconSets.AddRange(iconSets);
            _iconSet = iconSets[0];
            if (_button != null)
            {
                _button.Width = _button.Height = size * scale;
                _button.IsEnabledChanged += (sender, e) => ShowIcon();
                ShowIcon();
            }
        }

        public Visibility Visibility
        {
            get { return _button != null ? _button.Visibility : _visibility; }
            set
            {
                _visibility = value;
                if (_button != null)
                {
                    _button.Visibility = value;
                }
            }
        }

        public void SelectIconSet(string name)
        {
            _iconSet = _iconSets.Find(set => set.Name == name) ?? _iconSet;
            ShowIcon();
        }

        private void ShowIcon()
        {
            if (_button == null)
            {
                return;
            }
            ImageSource icon = _button.TryFindResource(_button.IsEnabled ? _iconSet.NormalIcon : _iconSet.DisabledIcon) as ImageSource;
            if (icon != null)
            {
                _button.Content = new Image { Source = icon };
            }
        }
    }

    /// <summary>Lengths as fractions of the primary screen.</summary>
    public static class WpfScreenMeasure
    {
        public static double Dimension(double fraction)
        {
            return Height(fraction);
        }

        public static double Width(double fraction)
        {
            return SystemParameters.PrimaryScreenWidth * fraction;
        }

        public static double Height(double fraction)
        {
            return SystemParameters.PrimaryScreenHeight * fraction;
        }
    }

    /// <summary>Shared settings of the progress window.</summary>
    public static class Progress
    {
        public static bool IsWpf { get; set; }
        public static double ScreenCurtainOpacity { get; set; }
    }

    /// <summary>Where and as what the application runs; the host sets these at start.</summary>
    public static class ApplicationProperties
    {
        static ApplicationProperties()
        {
            ApplicationRootPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
            ApplicationInstance = "";
            Assembly entry = Assembly.GetEntryAssembly();
            ApplicationName = entry != null ? entry.GetName().Name : "";
        }

        public static string ApplicationRootPath { get; set; }
        public static string ApplicationInstance { get; set; }
        public static string ApplicationName { get; set; }
    }

    public static class Instantiator
    {
        /// <summary>Creates the named type from the assembly file, or returns null on any failure.</summary>
        public static T CreateInstance<T>(string assemblyPath, string typeName) where T : class
        {
            try
            {
                return Assembly.LoadFrom(assemblyPath).CreateInstance(typeName) as T;
            }
            catch (Exception ex)
            {
                MsgLog.LogExMessage("Failed to create " + typeName + " from " + assemblyPath, ex);
                return null;
            }
        }
    }

    public static class OurCursors
    {
        public static Cursor Arrow
        {
            get { return Cursors.Arrow; }
        }

        public static Cursor Processing
        {
            get { return Cursors.Wait; }
        }
    }

    public class ServiceLocator
    {
        private readonly IServiceProvider _serviceProvider;

        public ServiceLocator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public object LocateService(Type serviceType)
        {
            return _serviceProvider != null ? _serviceProvider.GetService(serviceType) : null;
        }

        public static T LocateService<T>(IServiceProvider serviceProvider) where T : class
        {
            return new ServiceLocator(serviceProvider).LocateService(typeof(T)) as T;
        }
    }

    /// <summary>Keeps the services that unit conversions are looked up in.</summary>
    public static class EngineeringUnitHelper
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
    }

    public static class ProcessUtilities
    {
        public static Process RunApplication(string path, string arguments, ProcessWindowStyle windowStyle, bool useShellExecute)
        {
            return Process.Start(new ProcessStartInfo(path, arguments) { WindowStyle = windowStyle, UseShellExecute = useShellExecute });
        }

        /// <summary>The Windows folder, ending in a separator.</summary>
        public static string WindowsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Windows) + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// Runs a control's IPersistStateDN and threads a running result: the first error stays, a
    /// control without the interface leaves the result alone.
    /// </summary>
    public static class PersistStateUtil
    {
        public static int LoadPersistState(object storage, object control, int persistStateFlag, object clients, int result)
        {
            return Call(control, result, (IPersistStateDN persist, out int callResult) => persist.LoadState_r(storage, persistStateFlag, clients, out callResult));
        }

        public static int SavePersistState(object storage, object control, int persistStateFlag, object clients, int result)
        {
            return Call(control, result, (IPersistStateDN persist, out int callResult) => persist.SaveState_r(storage, persistStateFlag, clients, out callResult));
        }

        private delegate void PersistCall(IPersistStateDN persist, out int callResult);

        private static int Call(object control, int result, PersistCall call)
        {
            IPersistStateDN persist = control as IPersistStateDN;
            if (persist == null)
            {
                return result;
            }
            int callResult;
            call(persist, out callResult);
            return result < 0 ? result : callResult;
        }
    }

    /// <summary>
    /// Plain stand-in for the screen's brightness control (a device): it keeps the value last set.
    /// The curtain conversion is real.
    /// </summary>
    public class ScreenBrightness
    {
        public double Brightness { get; set; }

        /// <summary>Brightness 0 to 100 as the opacity of a black curtain: 100 gives 0, 0 gives 0.9.</summary>
        public static double ConvertBrightnessToCurtainOpacity(double brightness)
        {
            return (100 - brightness) * 0.9 / 100;
        }
    }
}
