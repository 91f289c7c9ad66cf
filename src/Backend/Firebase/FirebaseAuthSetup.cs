/*
 * Holds the three Firebase app settings that FirebaseAuthAdapter copies into AppOptions during
 * initialization.
 */
namespace Sydenor.Backend.Firebase
{
    public class FirebaseAuthSetup
    {
        public string ApiKey    { get; set; }
        public string AppId     { get; set; }
        public string ProjectId { get; set; }
    }
}
