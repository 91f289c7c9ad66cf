/*
 * The kind of a flash message, from plain information to an error.
 */
namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageType
    {
        Info,
        Warning,
        Error
    }
}
