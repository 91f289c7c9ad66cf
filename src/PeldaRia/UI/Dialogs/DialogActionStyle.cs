namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// The kind of a dialog button: the usual action, the one that dismisses, or one that deletes or
    /// leaves.
    /// </summary>
    public enum DialogActionStyle
    {
        Default,
        Cancel,
        Destructive
    }
}
