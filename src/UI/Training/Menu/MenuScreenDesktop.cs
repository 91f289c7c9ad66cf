using System.Collections.Generic;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Menu;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Menu
{
    /// <summary>
    /// Desktop and TV layout: focus moves sideways within a row, wrapping round, and up or down to
    /// the first button of the row above or below; close sits above the top row and below the
    /// bottom one.
    /// </summary>
    public class MenuScreenDesktop : MenuScreen
    {
        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            var closeButton = Navigation.Add(title.CloseButton.ButtonComponent);

            // Hidden and removed buttons are left out, and rows left empty are skipped.
            var rows = new List<List<Node>>();
            foreach (UIRect row in new[] { topRow, middleRow, bottomRow })
            {
                var nodes = new List<Node>();
                foreach (MenuButtonView button in Buttons)
                {
                    if (button != null && button.Active && button.Parent == row.transform)
                    {
                        nodes.Add(Navigation.Add(button.Button.ButtonComponent));
                    }
                }
                if (nodes.Count > 0)
                {
                    rows.Add(nodes);
                }
            }

            for (int i = 0; i < rows.Count; i++)
            {
                var nodes = rows[i];
                var up = i > 0 ? rows[i - 1][0] : closeButton;
                var down = i < rows.Count - 1 ? rows[i + 1][0] : closeButton;
                for (int j = 0; j < nodes.Count; j++)
                {
                    nodes[j].Left(nodes[(j + nodes.Count - 1) % nodes.Count])
                        .Right(nodes[(j + 1) % nodes.Count])
                        .Up(up)
                        .Down(down);
                }
            }

            if (rows.Count > 0)
            {
                closeButton.Down(rows[0][0])
                    .Up(rows[rows.Count - 1][0]);
            }

            Navigation.Default = closeButton;
        }
    }
}
