// Stand-in for the Braze (Appboy) SDK's IInAppMessage: an in-app message's text and image.
namespace Appboy.Models.InAppMessage
{
    public interface IInAppMessage
    {
        string Message { get; }

        string ImageURI { get; }
    }
}
