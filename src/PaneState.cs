/*
 * Defines the two states a pane can take: Docked or Free.
 */
namespace Lornevia.ScreenManagement.WindowManager
{
    public enum PaneState
    {
        Docked,
        Free
    }
}
