// Stand-in for the Unity engine's legacy UI Text: a Graphic showing a string; its preferred size is measured from the text's length and font size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public int fontSize { get; set; } = 14;

        public float preferredWidth => TextMeasure.Width(text, fontSize);

        public float preferredHeight => TextMeasure.Height(text, fontSize, 0f);
    }
}
