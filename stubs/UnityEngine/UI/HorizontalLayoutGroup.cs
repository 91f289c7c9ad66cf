// Stand-in for the Unity engine's HorizontalLayoutGroup: a row layout (settings only).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
