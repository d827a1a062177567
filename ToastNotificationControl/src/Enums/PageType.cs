/*
 * Names four toast pages: authorization, preparation, progress and finish.
 */
namespace ToastNotificationControl.Enums
{
    public enum PageType
    {
        Auth,
        Preparing,
        Progress,
        Finish
    }
}
