// Stand-in for Firebase's AppOptions: the app's identifiers given to FirebaseApp.Create.
namespace Firebase
{
    public sealed class AppOptions
    {
        public string ApiKey { get; set; }

        public string AppId { get; set; }

        public string ProjectId { get; set; }
    }
}
