namespace Sydenor.UI.Login
{
    /// <summary>
    /// One rule an input value must meet, with the message shown when it does not.
    /// </summary>
    public abstract class Condition
    {
        public abstract string ErrorMessage { get; }

        public abstract bool IsValid(string value);
    }
}
