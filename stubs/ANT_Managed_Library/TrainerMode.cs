// Stands in for the ANT USB stick library (ANT_Managed_Library): the control mode the simulated trainer was last put in.
namespace ANT_Managed_Library
{
    public enum TrainerMode
    {
        None,
        TargetPower,
        Simulation
    }
}
