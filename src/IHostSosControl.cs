/*
 * Declares an interface exposing a readable and writable double Width.
 */
namespace Lornevia.ScreenManagement.WindowManager
{
    public interface IHostSosControl
    {
        double Width { get; set; }
    }
}
