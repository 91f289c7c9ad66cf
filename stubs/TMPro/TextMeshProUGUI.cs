// Stand-in for TextMesh Pro's TextMeshProUGUI: a TextMesh Pro text in a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
