/*
 * Desktop screen that adds directional navigation between controls on top of the desktop layout.
 * The navigation graph is rebuilt at Start, whenever the country list's visible rows change, and
 * whenever the list is shown or hidden. With the list hidden the form fields form a vertical
 * chain, with the day, month and year dropdowns side by side. With the list open the graph comes
 * from NavigationNodesFactory and covers the list rows.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenDesktop : EditUserProfileScreenDesktopNoNavigation
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // Scrolling the country list changes which rows exist, so the graph is rebuilt each
            // time the visible items change.
            countriesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);

            // Deselecting first drops the focus left over from the view that was just swapped out.
            navigation.Deselect();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // A disabled navigation component is left alone, with no rebuild.
            if (!navigation.enabled)
            {
                return;
            }

            // The graph is cleared and rebuilt from scratch rather than patched.
            navigation.Clear();

            if (countriesListView.Hidden)
            {
                Node userNameInputNode = navigation.Add(userNameInput.InputFieldComponent);
                Node genderToggleNode = navigation.Add(genderToggleBar.SelectableComponent);
                Node unitsToggleNode = navigation.Add(unitsToggleBar.SelectableComponent);
                Node weightInputNode = navigation.Add(weightInput.InputFieldComponent);
                Node dayDropdownNode = navigation.Add(dateOfBirthPicker.DayDropdown.ButtonComponent);
                Node monthDropdownNode = navigation.Add(dateOfBirthPicker.MonthDropdown.ButtonComponent);
                Node yearDropdownNode = navigation.Add(dateOfBirthPicker.YearDropdown.ButtonComponent);
                Node countryButtonNode = navigation.Add(countrySelectionButton.ButtonComponent);
                Node continueButtonNode = navigation.Add(ContinueButton.ButtonComponent);

                // Each field links down to the next and up to the previous; all three date
                // dropdowns go up to weight and down to country, and country goes back up to the
                // day dropdown.
                userNameInputNode.Down(genderToggleNode);
                genderToggleNode.Up(userNameInputNode)
                                .Down(unitsToggleNode);
                unitsToggleNode.Up(genderToggleNode)
                               .Down(weightInputNode);
                weightInputNode.Up(unitsToggleNode)
                               .Down(dayDropdownNode);
                dayDropdownNode.Right(monthDropdownNode)
                               .Up(weightInputNode)
                               .Down(countryButtonNode);
                monthDropdownNode.Left(dayDropdownNode)
                                 .Right(yearDropdownNode)
                                 .Up(weightInputNode)
                                 .Down(countryButtonNode);
                yearDropdownNode.Left(monthDropdownNode)
                                .Up(weightInputNode)
                                .Down(countryButtonNode);
                countryButtonNode.Up(dayDropdownNode)
                                 .Down(continueButtonNode);
                continueButtonNode.Up(countryButtonNode);

                // Focus starts on the username field.
                navigation.Default = userNameInputNode;
            }
            else
            {
                (List<Node> listNodes, Node topBarBackNode, Node topBarContinueNode) =
                    NavigationNodesFactory.GetListNodes(navigation, countriesListView);

                // With no visible rows the method returns before UpdateTopology, leaving the
                // just-cleared graph empty.
                if (listNodes.IsNullOrEmpty())
                {
                    return;
                }

                NavigationNodesFactory.CreateListNavigation(listNodes);
                navigation.Default = listNodes.First();
            }

            // Called only after all links are set, so the topology reflects the full graph.
            navigation.UpdateTopology();
        }
    }
}
