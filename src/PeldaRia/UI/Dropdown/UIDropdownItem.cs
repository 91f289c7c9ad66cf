namespace PeldaRia.UI.Dropdown
{
    /// <summary>
    /// One entry of a UIDropdown's list: a button showing the entry's text.
    /// </summary>
    public class UIDropdownItem : UIButton
    {
        public int Index { get; set; }
    }
}
