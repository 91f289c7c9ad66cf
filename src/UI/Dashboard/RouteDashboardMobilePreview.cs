/*
 * Mobile scroll indicator that shows a row of small tile placeholders, one per tile, and a frame
 * image marking the visible part of the scrolled content. Set must run before UpdateFramePosition:
 * Set sizes the frame and records its resting position initPos, which each position update clamps
 * against.
 */
namespace Sydenor.UI.Dashboard
{
	using PeldaRia.UI;
	using UnityEngine;
	using UnityEngine.UI;

	public class RouteDashboardMobilePreview : UIView
	{
		/// <summary>
		/// These sentinels stay until Set assigns the real tile width and spacing.
		/// </summary>
		private float tilePreviewWidth = float.MinValue;
		private float tilePreviewSpacing = float.MinValue;

		private const string frameImage = "Images/mobileDashboardPreviewRect";

		private const int tilePreviewHeight = 16;

		private const int minWidth = 200;
		private const int maxWidth = 400;
		private const int height = 24;

		private UIRect tilesRect;
		private UIImage frame;
		private HorizontalLayoutGroup layout;
		private Vector2 initPos;

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Black70;
			SetCornerRadius(16f);
			Size = Vector2.zero;

			tilesRect = UIRect.Create<UIRect>(transform);
			layout = tilesRect.AddComponent<HorizontalLayoutGroup>();

			frame = UIRect.Create<UIImage>(transform);
			frame.Sprite = Resources.Load<Sprite>(frameImage);
			frame.ImageComponent.type = Image.Type.Tiled;
			frame.Size = new Vector2(0, 18);
		}

		public void Set(int tileCount, float scrollViewWidth, float contentWidth)
		{
			Clear();
			
			tilePreviewWidth = 62f;
			tilePreviewSpacing = 5.6f;
			layout.spacing = tilePreviewSpacing;


			// The width covers the tiles, the gaps between them and one spacing on each side. For
			// 3 tiles: 2*5.6 + 3*62 + 2*5.6 = 208.4.
			float width = (2 * tilePreviewSpacing) + (tileCount * tilePreviewWidth) + ((tileCount - 1) * tilePreviewSpacing);
			// How many viewport widths the content spans.
			float ratio = contentWidth / scrollViewWidth;

			tilesRect.Height = tilePreviewHeight;

			// Capped at maxWidth. For 6 tiles, 11.2 + 372 + 28 = 411.2, which becomes 400.
			width = width > maxWidth ? maxWidth : width;
			Width = width;
			Height = height;
			// Leaves one spacing of margin on each side of the tile row.
			tilesRect.Width = Width - 2 * tilePreviewSpacing;

			for (int i = 0; i < tileCount; i++)
				CreateTilePreview();

			tilesRect.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			// The frame shrinks by the content-to-viewport ratio. A 208.4-wide preview whose
			// content is twice the viewport gets a 104.2-wide frame.
			frame.Width = width / ratio;
			frame.Layout(0, 0.5f, 0, 0.5f, 2, 0, 0, 0);
			initPos = frame.Position;
		}

		private void Clear()
		{
			// Destroy is deferred, so childCount stays the same during the loop and every old tile
			// is visited.
			for (int i = 0; i < tilesRect.transform.childCount; i++)
				Destroy(tilesRect.transform.GetChild(i).gameObject);
		}

		private void CreateTilePreview()
		{
			UIView view = UIRect.Create<UIView>(tilesRect.transform);
			view.Size = new Vector2(tilePreviewWidth, tilePreviewHeight);

			view.BackgroundColor = Colors.Gray33;
			view.SetCornerRadius(8f);
		}

		public void UpdateFramePosition(float scrollViewWidth, float offset)
		{
			// Maps the content offset to a frame offset through the viewport-to-frame ratio,
			// moving the frame opposite to the offset. With a 400 viewport and a 100 frame the
			// ratio is 4, so an offset of -200 moves the frame 50 to the right.
			float ratio = scrollViewWidth / frame.Width;
			Vector2 newPos = initPos;
			newPos.x -= offset / ratio;

			// Keeps the frame between its start position and the preview's right edge, less a
			// 2-unit margin.
			if (newPos.x < initPos.x)
				newPos.x = initPos.x;
			if (newPos.x > initPos.x + Width - frame.Width - 2)
				newPos.x = initPos.x + Width - frame.Width - 2;

			frame.Position = newPos;
		}
	}
}
