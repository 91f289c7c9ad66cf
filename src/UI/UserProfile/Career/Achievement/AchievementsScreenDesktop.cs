/*
 * Builds the directional focus-navigation graph for the desktop achievements screen.
 * UpdateNavigation clears the graph and adds the top bar nodes, the back button, three section
 * headers and one node for each visible, non-hidden item in each section. It then links them top
 * to bottom: back button, then each header, then that section's grid, which CreateGridNavigation
 * wires. The graph is rebuilt in Start, whenever the list's visible items change, and through the
 * top bar's callback. Opening an achievement's detail replaces the graph with only its close
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Career.Achievements;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.Career.Achievement.Challenge;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;
using Color = UnityEngine.Color;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class AchievementsScreenDesktop : AchievementsScreenBase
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

			achievementsList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
			navigation = AddComponent<UINavigation>();
			topBar.UpdateNavigationAction = UpdateNavigation;
			navigation.WorkoutScrollVerticalOffset = 500f;
		}

		protected void UpdateNavigation()
		{
			navigation.Clear();
			var topBarNodes = topBar.UpdateNavigation(navigation);
			// When the top bar's fifth value is true, the graph stops after the top bar's own
			// nodes.
			if (topBarNodes.Item5)
			{
				return;
			}
			// Becomes navigation.Default at the end, so focus starts on the back button.
			Node backNode = navigation.Add(achievementsList.HeaderView.BackButton.ButtonComponent, null, true, null);

			var challengesNodes = new List<Node>();
			var lifetimeAchievementNodes = new List<Node>();
			var outdoorAchievementNodes = new List<Node>();

			Node challengesNode = navigation.Add(achievementsList.ChallengesHeaderView.SelectableComponent, null, true, null);
			Node lifetimeAchievementsNode = navigation.Add(achievementsList.LifetimeHeaderView.SelectableComponent, null, true, null);
			Node outdoorAchievementsNode = navigation.Add(achievementsList.OutdoorHeaderView.SelectableComponent, null, true, null);

			challengesNodes.AddRange(GetListNodes<ChallengesListViewItem, ChallengeView>(achievementsList));
			lifetimeAchievementNodes.AddRange(GetListNodes<AchievementsListViewItem, AchievementView>(achievementsList));
			outdoorAchievementNodes.AddRange(GetListNodes<OutdoorAchievementsListViewItem, OutdoorAchievementView>(achievementsList));

			// Empty sections give null here, and the ?? fallbacks below then jump straight to the
			// next header.
			Node firstChallengesNode = challengesNodes.FirstOrDefault();
			Node firstLifetimeAchievementNode = lifetimeAchievementNodes.FirstOrDefault();
			Node firstOutdoorAchievementNode = outdoorAchievementNodes.FirstOrDefault();

			// Up from the next header goes to the first node of the previous grid's last row, not
			// to its very last node.
			Node lastChallengesNode = GetFirstNodeOnLastRow(challengesNodes);
			Node lastLifetimeAchievementsNode = GetFirstNodeOnLastRow(lifetimeAchievementNodes);

			// The top bar's fourth node is linked to the back button only when it tests true.
			if (topBarNodes.Item4)
			{
				topBarNodes.Item4.Down(backNode);
				backNode.Up(topBarNodes.Item4);
			}

			backNode.Down(challengesNode);
			challengesNode.Up(backNode).Down(firstChallengesNode ?? lifetimeAchievementsNode);
			// Each header goes down to its grid's first item, or to the next header when its
			// section is empty.
			lifetimeAchievementsNode.Down(firstLifetimeAchievementNode ?? outdoorAchievementsNode).Up(lastChallengesNode ?? challengesNode);
			outdoorAchievementsNode.Down(firstOutdoorAchievementNode).Up(lastLifetimeAchievementsNode ?? lifetimeAchievementsNode);

			// The support link is optional. When present it sits to the right of the outdoor
			// header and shares that header's up and down targets.
			if (achievementsList.SupportLinkButton != null)
			{
				Node supportButtonNode = navigation.Add(achievementsList.SupportLinkButton.ButtonComponent, null, true, null);
				outdoorAchievementsNode.Right(supportButtonNode);
				supportButtonNode.Left(outdoorAchievementsNode).Up(lastLifetimeAchievementsNode ?? lifetimeAchievementsNode).Down(firstOutdoorAchievementNode);
			}

			CreateGridNavigation<ChallengesListViewItem>(challengesNodes, achievementsList, challengesNode, lifetimeAchievementsNode);
			CreateGridNavigation<AchievementsListViewItem>(lifetimeAchievementNodes, achievementsList, lifetimeAchievementsNode, outdoorAchievementsNode);
			CreateGridNavigation<OutdoorAchievementsListViewItem>(outdoorAchievementNodes, achievementsList, outdoorAchievementsNode, null);

			navigation.Default = backNode;
			navigation.UpdateTopology();
		}

		protected override void ChangeNavigationToAchievementDetail(UIButton closeButton)
		{
			navigation.Clear();
			navigation.Default = navigation.Add(closeButton.ButtonComponent, null, true, null);
			navigation.UpdateTopology();
		}

		/// <summary>
		/// Example with 3 columns: 7 nodes leave 1 in the last row, so the node at index 6 is
		/// returned; 6 nodes leave a full row, so index 3 is returned. An empty list returns null.
		/// </summary>
		private Node GetFirstNodeOnLastRow(List<Node> nodes)
		{
			int columnCount = achievementsList.GetColumnCount();
			int itemCountInLastRow = nodes.Count % columnCount == 0 ? columnCount : nodes.Count % columnCount;

			if (!nodes.IsNullOrEmpty())
			{
				return nodes.Skip(nodes.Count - itemCountInLastRow).Take(1).FirstOrDefault();
			}
			return null;
		}

		/// <summary>
		/// Matches list items by exact type, so subclasses are excluded. It registers every
		/// non-hidden view in item order, which gives the row-major order that CreateGridNavigation
		/// indexes into.
		/// </summary>
		private List<Node> GetListNodes<T, U>(UIListView sourceListView) where T : AchievementsListViewItemBase<U> where U : UIButton
		{
			var result = new List<Node>();
			var achievementListViewItems = sourceListView.VisibleItems.Where(i => i.GetType() == typeof(T));
			foreach (var item in achievementListViewItems)
			{
				T listViewItem = (T)item;
				for (int j = 0; j < listViewItem.Count; j++)
				{
					U achievementView = listViewItem.Get(j);
					if (!achievementView.Hidden)
					{
						result.Add(navigation.Add(achievementView.ButtonComponent, null, true, null));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Wires the nodes as a row-major grid. rowCount is the number of visible list items of
		/// type T, each treated as one row.
		/// </summary>
		private void CreateGridNavigation<T>(List<Node> gridNodes, AchievementsListView list,
			Node toTop, Node toBottom) where T : UIListViewItem
		{
			int columnCount = list.GetColumnCount();
			int rowCount = list.VisibleItems.Where(item => item.GetType() == typeof(T)).Count();

			for (int i = 0; i < gridNodes.Count; i++)
			{
				int row = i / columnCount;
				int column = i % columnCount;

				Node left = column > 0 ? gridNodes[i - 1] : null;
				Node right = column < columnCount - 1 && i + 1 < gridNodes.Count ? gridNodes[i + 1] : null;
				// Nodes in the first row go up to the section header.
				Node up = row > 0 ? gridNodes[i - columnCount] : toTop;
				// On every row but the last, down goes to the node below it, or to the grid's last
				// node when the row below is shorter. On the last row it goes to toBottom.
				// Example: 3 columns and 5 nodes in 2 rows, so node 2 finds index 5 out of range
				// and goes down to node 4.
				Node down = row < rowCount - 1
					? i + columnCount < gridNodes.Count ? gridNodes[i + columnCount] : gridNodes.LastOrDefault()
                    : toBottom;

				gridNodes[i].Left(left).Right(right).Up(up).Down(down);
			}
		}
	}
}
