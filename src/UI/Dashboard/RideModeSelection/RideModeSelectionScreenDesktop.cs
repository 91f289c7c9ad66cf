/*
 * Desktop variant of the ride-mode selection screen that adds directional focus navigation across
 * its buttons. Initialize attaches the UINavigation component. Start runs after the views exist;
 * it registers each button and toggle as a node, links neighbours for up, down, left and right
 * moves, makes the training card the starting focus and rebuilds the topology.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class RideModeSelectionScreenDesktop : RideModeSelectionScreenBase
{
    private UINavigation navigation;
    
    protected override void Start()
    {
        base.Start();
        UpdateNavigation();
    }
    
    protected override void Initialize()
    {
        base.Initialize();
        navigation = AddComponent<UINavigation>();
    }

    private void UpdateNavigation()
    {
        navigation.Clear();

        Node closeNode = navigation.Add(title.CloseButton.ButtonComponent);
        Node trainingNode = navigation.Add(trainingView.ButtonComponent);
        Node timeTrialNode = navigation.Add(timeTrialView.ButtonComponent);
        Node settingsNode = navigation.Add(settingsButton.ButtonComponent);

        Node virtualPartnersEditNode = navigation.Add(quickSettingsView.VirtualPartnersView.EditButton.ButtonComponent);
        Node ghostRidersMinusNode = navigation.Add(quickSettingsView.GhostRidersView.MinusButton.ButtonComponent);
        Node ghostRidersPlusNode = navigation.Add(quickSettingsView.GhostRidersView.PlusButton.ButtonComponent);
        Node realityLevelMinusNode = navigation.Add(quickSettingsView.RealityLevelView.MinusButton.ButtonComponent);
        Node realityLevelPlusNode = navigation.Add(quickSettingsView.RealityLevelView.PlusButton.ButtonComponent);
        Node comparisonWithPersonalBestNode = navigation.Add(quickSettingsView.CompareWithPRView.CompareWithPRToggleBar.SelectableComponent);
        
        // Each direction is set explicitly per node: training goes Down to the virtual-partners
        // edit button, and that button's Up points back to training.
        trainingNode
            .Up(settingsNode)
            .Left(settingsNode)
            .Right(timeTrialNode)
            .Down(virtualPartnersEditNode);
        
        // Right from time trial goes to the close button in the title row, and Down lands on the
        // reality-level plus button.
        timeTrialNode
            .Up(closeNode)
            .Left(trainingNode)
            .Down(realityLevelPlusNode)
            .Right(closeNode);
        
        settingsNode
            .Down(trainingNode)
            .Right(closeNode);

        closeNode
            .Down(timeTrialNode)
            .Left(settingsNode);
        
        // The virtual-partner and ghost-rider controls go Up to training, while the reality-level
        // and comparison controls go Up to time trial.
        virtualPartnersEditNode
            .Up(trainingNode)
            .Right(ghostRidersMinusNode);
        
        ghostRidersMinusNode
            .Up(trainingNode)
            .Left(virtualPartnersEditNode)
            .Right(ghostRidersPlusNode);

        ghostRidersPlusNode
            .Up(trainingNode)
            .Left(ghostRidersMinusNode)
            .Right(realityLevelMinusNode);
        
        realityLevelMinusNode
            .Up(timeTrialNode)
            .Left(ghostRidersPlusNode)
            .Right(realityLevelPlusNode);
        
        realityLevelPlusNode
            .Up(timeTrialNode)
            .Left(realityLevelMinusNode)
            .Right(comparisonWithPersonalBestNode);

        comparisonWithPersonalBestNode
            .Up(timeTrialNode)
            .Left(realityLevelPlusNode);
        
        // Training receives focus first, and UpdateTopology runs only after every link is set.
        navigation.Default = trainingNode;
        
        navigation.UpdateTopology();
    }
}
}
