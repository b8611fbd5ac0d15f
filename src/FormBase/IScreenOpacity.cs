namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    /// <summary>
    /// Implementers show a curtain whose opacity dims them to the screen brightness.
    /// </summary>
    public interface IScreenOpacity
    {
        double ScreenCurtainOpacity { get; set; }
    }
}
