// Stand-in for the Braze (Appboy) SDK's InAppMessageSlideup: an in-app message without header or buttons.
namespace Appboy.Models.InAppMessage
{
    public class InAppMessageSlideup : IInAppMessage
    {
        public string Message { get; set; }

        public string ImageURI { get; set; }
    }
}
