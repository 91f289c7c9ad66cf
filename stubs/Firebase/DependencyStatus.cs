// Stand-in for Firebase's DependencyStatus: what FirebaseApp.CheckAndFixDependenciesAsync reports.
namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }
}
