namespace Lornevia.ScreenManagement.WindowManager
{
    using System.Windows.Media.Effects;
    using System.Windows;
    using System.Windows.Media.Media3D;
    using Lornevia.CommonAndInterfaces.Utility;

    /// <summary>
    /// Implementers expose a width that callers can both read and set.
    /// </summary>
    public interface IHostSosControl
    {
        double Width { get; set; }
    }
}
