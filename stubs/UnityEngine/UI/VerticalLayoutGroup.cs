// Stand-in for the Unity engine's VerticalLayoutGroup: a column layout (settings only).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
