/*
 * Session states, implicitly numbered 0 to 2: Initialized, Running, Terminated.
 */
namespace Sydenor.Backend.Career.Session
{
public enum CareerTrainingSessionState
    {
        Initialized, Running, Terminated
    }
}
