/*
 * Shows a page indicator made of child views, one button per page, and keeps them in step with its
 * properties. Changing PageCount creates or destroys dots. Every change of page, colour, size or
 * interactable state restyles all dots through UpdateIndicators, and changes of count or size also
 * request a new layout. LayoutChildren centres the row in the view, and TrimSize first shrinks the
 * view to fit the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// A row of round dots, one per page, centred in the view; the dot of CurrentPage has
    /// ActiveColor, the others InactiveColor. The dots are IndicatorSize wide and as far apart. While
    /// Interactable, clicking a dot makes its page current.
    /// </summary>
    public class UIPageControl : UIView
    {
        /// <summary>
        /// A dot's position in this list is the page number its button selects.
        /// </summary>
        private readonly List<UIView> indicators = new List<UIView>();

        private int pageCount;

        private int currentPage;

        private Color activeColor = Color.white;

        private Color inactiveColor = new Color(1f, 1f, 1f, 0.4f);

        private float indicatorSize = 8f;

        private bool interactable = true;

        public int PageCount
        {
            get => pageCount;
            set
            {
                // A negative count becomes zero, which removes every dot.
                pageCount = Mathf.Max(0, value);
                while (indicators.Count < pageCount)
                {
                    // Each new dot gets the next index, so its button sets CurrentPage to its own
                    // position.
                    CreateIndicator(indicators.Count);
                }
                while (indicators.Count > pageCount)
                {
                    // Dots are removed from the end. Each is deactivated before Destroy because
                    // Unity carries out Destroy only at the end of the frame, and deactivating
                    // hides the dot at once.
                    UIView indicator = indicators[indicators.Count - 1];
                    indicators.RemoveAt(indicators.Count - 1);
                    indicator.Active = false;
                    Destroy(indicator.gameObject);
                }
                UpdateIndicators();
                NeedsLayoutChildren = true;
            }
        }

        public int CurrentPage
        {
            get => currentPage;
            set
            {
                // The value is not clamped: a page outside 0 to PageCount - 1 leaves every dot
                // inactive.
                currentPage = value;
                UpdateIndicators();
            }
        }

        public Color ActiveColor
        {
            get => activeColor;
            set
            {
                activeColor = value;
                UpdateIndicators();
            }
        }

        public Color InactiveColor
        {
            get => inactiveColor;
            set
            {
                inactiveColor = value;
                UpdateIndicators();
            }
        }

        public float IndicatorSize
        {
            get => indicatorSize;
            set
            {
                indicatorSize = value;
                UpdateIndicators();
                NeedsLayoutChildren = true;
            }
        }

        public bool Interactable
        {
            get => interactable;
            set
            {
                interactable = value;
                UpdateIndicators();
            }
        }

        /// <summary>
        /// Sizes the view to its dots.
        /// </summary>
        public void TrimSize()
        {
            // n dots with gaps one dot wide take 2n - 1 dot widths, so 5 pages at size 8 give 72
            // by 8. Max keeps zero pages at width 0 instead of -8.
            Size = new Vector2(Mathf.Max(0f, pageCount * 2f - 1f) * indicatorSize, indicatorSize);
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The left edge that centres the 2n - 1 widths: with width 100 and 5 dots of 8, (100 -
            // 72) / 2 = 14, so the dots sit at 14, 30, 46, 62 and 78.
            float left = (Width - Mathf.Max(0f, pageCount * 2f - 1f) * indicatorSize) / 2f;
            for (int i = 0; i < indicators.Count; i++)
            {
                // Each dot is also centred vertically.
                indicators[i].Position = new Vector2(left + i * 2f * indicatorSize, (Height - indicatorSize) / 2f);
            }
        }

        private void CreateIndicator(int index)
        {
            UIView indicator = Create<UIView>(transform, "indicator" + index);
            Button button = indicator.AddComponent<Button>();
            // The lambda captures the method's index parameter, so each listener keeps the page of
            // its own dot.
            button.onClick.AddListener(() => CurrentPage = index);
            indicators.Add(indicator);
        }

        private void UpdateIndicators()
        {
            for (int i = 0; i < indicators.Count; i++)
            {
                UIView indicator = indicators[i];
                indicator.Size = new Vector2(indicatorSize, indicatorSize);
                // A corner radius of half the size turns the square dot into a circle.
                indicator.SetCornerRadius(indicatorSize / 2f);
                indicator.BackgroundColor = i == currentPage ? activeColor : inactiveColor;
                // Relies on every dot having the Button that CreateIndicator added.
                indicator.GetComponent<Button>().interactable = interactable;
            }
        }
    }
}
