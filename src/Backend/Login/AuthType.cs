namespace Sydenor.Backend.Login
{
    /// <summary>
    /// How a user signs in: a remembered user by id, email and password, or a sign-in provider.
    /// </summary>
    public enum AuthType
    {
        UserId,
        EmailPass,
        AppleId,
        Facebook,
        Lorvavo
    }
}
