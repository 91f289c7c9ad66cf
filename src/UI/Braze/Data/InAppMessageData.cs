/*
 * Defines the in-app message model shared by both adapters, along with helpers that pick buttons
 * by ID and convert native Braze JSON into that model.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Appboy.Models.InAppMessage;
using System;
using System.Linq;

namespace Sydenor.UI.Braze.Data {
    public class InAppMessageData {
        /// <summary>
        /// Key the adapters use to find a message again. CreateFromMobileJson fills it with a new
        /// GUID instead of any id taken from Braze.
        /// </summary>
        [DataMember(Name = "triggerId")]
        public string TriggerId;

        /// <summary>
        /// Optional; set only for immersive messages.
        /// </summary>
        [DataMember(Name = "header")]
        public string Title;

        [DataMember(Name = "message")]
        public string Message;

        [DataMember(Name = "imageUrl")]
        public string ImageUrl;

        [DataMember(Name = "buttons")]
        public List<InAppMessageButtonData> Buttons;
    }

    public static class InAppMessageDataExtension {

        /// <summary>
        /// With two or more buttons the primary one is ID 1; with one button it is ID 0. A null
        /// message, a null list or no matching ID gives null.
        /// </summary>
        public static InAppMessageButtonData GetPrimaryButton(this InAppMessageData thiz) {

            if (thiz?.Buttons == null)
                return null;

            return thiz.Buttons.Count > 1
                ? thiz.Buttons.FirstOrDefault(b => b.Id == 1)
                : thiz.Buttons.FirstOrDefault(b => b.Id == 0);
        }

        /// <summary>
        /// Null unless there are at least two buttons.
        /// </summary>
        public static InAppMessageButtonData GetSecondaryButton(this InAppMessageData thiz) {
            return thiz?.Buttons?.Count > 1
                ? thiz.Buttons.FirstOrDefault(b => b.Id == 0)//not number but IDs!
                   : null;
        }

        /// <summary>
        /// Builds the message with Braze's factory; only immersive messages contribute a header and
        /// buttons.
        /// </summary>
        public static InAppMessageData CreateFromMobileJson(string inAppMobileMessageJson) {
            var inApp = InAppMessageFactory.BuildInAppMessage(inAppMobileMessageJson);

            List<InAppMessageButtonData> buttons = null;
            string headerText = null;
            
            // Buttons are only present in full and modal message, not on slide-up.
            IInAppMessageImmersive hasButtons = inApp as IInAppMessageImmersive;
            if (null != hasButtons) {
                headerText = hasButtons.Header;
                if (null != hasButtons.Buttons && hasButtons.Buttons.Count > 0) {
                    // An unrecognised click action throws and aborts the whole conversion, not
                    // just that button.
                    buttons = hasButtons.Buttons.Select(button => {

                        string buttonClickAction;
                        switch (button.ButtonClickAction) {
                            case Appboy.Models.ClickAction.NEWS_FEED:
                                buttonClickAction = "NEWS_FEED";
                                break;
                            case Appboy.Models.ClickAction.URI:
                                buttonClickAction = "URI";
                                break;
                            case Appboy.Models.ClickAction.NONE:
                                buttonClickAction = "NONE";
                                break;
                            default:
                                throw new System.ArgumentOutOfRangeException(
                                    "Braze unknow inApp message click action type. ButtonClickAction:" +
                                    Enum.GetName(typeof(Appboy.Models.ClickAction),
                                        button.ButtonClickAction));
                        }

                        return new InAppMessageButtonData() {
                            ActionUri = button.URI,
                            Id = button.ButtonID,
                            Text = button.Text,
                            ClickActionType = buttonClickAction
                        };

                    }).ToList();
                }
            }

            // Calling this twice with the same JSON yields two different TriggerIds. Title and
            // Buttons stay null when the message has no header or no buttons.
            return new InAppMessageData() {
                TriggerId = Guid.NewGuid().ToString(),
                ImageUrl = inApp.ImageURI,
                Message = inApp.Message,
                Title = headerText,
                Buttons = buttons
            };
        }
    }
}
