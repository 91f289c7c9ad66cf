// Stand-in for the Braze (Appboy) SDK's ClickAction: what a tap on an in-app message or its button does.
namespace Appboy.Models
{
    public enum ClickAction
    {
        NEWS_FEED = 0,
        URI = 1,
        NONE = 2
    }
}
