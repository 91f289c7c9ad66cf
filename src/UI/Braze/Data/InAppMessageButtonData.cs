using System.Runtime.Serialization;

namespace Sydenor.UI.Braze.Data {
    public class InAppMessageButtonData {
        [DataMember(Name = "id")]
        public int Id;

        [DataMember(Name = "text")]
        public string Text;

        /// <summary>
        /// [ClickAction - Appboy C# SDK]
        /// possible values NEWS_FEED | URI | NONE
        /// </summary>
        [DataMember(Name = "clickAction")]
        public string ClickActionType;

        [DataMember(Name = "uri")]
        public string ActionUri;
    }
}
