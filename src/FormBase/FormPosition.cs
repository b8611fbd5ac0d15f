namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    /// <summary>
    /// Where a dialog opens. The first value is the default of a view model that sets none.
    /// </summary>
    public enum FormPosition
    {
        CurrentUserDefault,
        CenterScreenOverrideSaved,
        NullPos,
        WindowsDefault
    }
}
