using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A row of a UIListView. A row with a RecycleId goes back to the list's pool for that id when it
    /// leaves the list's sight or the data is reloaded (see UIListView.GetRecycledItem); a row
    /// without one is destroyed then if AutoDestroy is set, otherwise only deactivated. A click or a
    /// submit on the row selects it (Select).
    /// </summary>
    public class UIListViewItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        private Selectable selectable;

        public string RecycleId { get; set; }

        public bool AutoDestroy { get; set; }

        /// <summary>
        /// What keyboard navigation selects for this row: a Selectable on the row's own object, so
        /// that a submit reaches the row.
        /// </summary>
        public virtual Selectable SelectableComponent
        {
            get
            {
                if (selectable == null)
                {
                    selectable = gameObject.AddComponent<Selectable>();
                }
                return selectable;
            }
        }

        /// <summary>
        /// The list showing this row, and the row's place in it.
        /// </summary>
        internal UIListView ListView { get; set; }

        internal ListViewPath Path { get; set; }

        /// <summary>
        /// Selects this row in its list, as a person's choice (the list raises OnItemSelected).
        /// </summary>
        public void Select()
        {
            if (ListView != null)
            {
                ListView.ItemChosen(this);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Select();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Select();
        }
    }
}
