// Stand-in for the Unity engine's EventSystem: the scene's event system, holding the selected object and telling objects when they are selected or left.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The first enabled event system.
        public static EventSystem current
        {
            get => enabledSystems.Count > 0 ? enabledSystems[0] : null;
            set
            {
                // Setting an event system that is not enabled changes nothing and logs nothing in
                // this stub, unlike Unity, which logs an error.
                if (enabledSystems.Remove(value))
                {
                    enabledSystems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
            {
                return;
            }
            BaseEventData pointer = new BaseEventData(this);
            ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.selectHandler);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }
    }
}
