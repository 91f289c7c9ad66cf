// Stand-in for the Braze (Appboy) SDK's InAppMessageButton: one button of an immersive in-app message.
namespace Appboy.Models.InAppMessage
{
    public class InAppMessageButton
    {
        public int ButtonID { get; set; }

        public string Text { get; set; }

        public string URI { get; set; }

        public ClickAction ButtonClickAction { get; set; }
    }
}
