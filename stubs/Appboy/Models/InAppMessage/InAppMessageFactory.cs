// Stand-in for the Braze (Appboy) SDK's InAppMessageFactory: builds an in-app message from the SDK's JSON
// ("type", "message", "image_url", "header", "btns" of {"id", "text", "uri", "click_action"}).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Appboy.Models.InAppMessage
{
    public static class InAppMessageFactory
    {
        public static IInAppMessage BuildInAppMessage(string json)
        {
            JObject message = JObject.Parse(string.IsNullOrEmpty(json) ? "{}" : json);
            string type = (string)message["type"] ?? "SLIDEUP";
            if (type != "MODAL" && type != "FULL")
            {
                return new InAppMessageSlideup { Message = (string)message["message"], ImageURI = (string)message["image_url"] };
            }
            return new InAppMessageModal
            {
                Message = (string)message["message"],
                ImageURI = (string)message["image_url"],
                Header = (string)message["header"],
                Buttons = (message["btns"] as JArray ?? new JArray()).Select(button => new InAppMessageButton
                {
                    ButtonID = (int?)button["id"] ?? 0,
                    Text = (string)button["text"],
                    URI = (string)button["uri"],
                    ButtonClickAction = Enum.TryParse((string)button["click_action"], out ClickAction action) ? action : ClickAction.NONE
                }).ToList()
            };
        }
    }
}
