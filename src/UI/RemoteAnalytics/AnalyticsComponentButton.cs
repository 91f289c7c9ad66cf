/*
 * Sends the interaction analytics event when the UIButton's Button is clicked with the left mouse
 * button or submitted. Update records every frame whether the button was active and interactable.
 * Press sends if either that snapshot or the current state allows it, so a press still counts when
 * the button changed state since the last Update.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.RemoteAnalytics
{
    public class AnalyticsComponentButton : AnalyticsInteractionComponentBase, IPointerClickHandler, ISubmitHandler
    {
        private Button button;
        
        protected override void Awake()
        {
            base.Awake();
            
            // The UIButton supplies the underlying Button; Awake throws when it exposes none.
            uiButton = GetComponent<UIButton>();
            button = uiButton.ButtonComponent;
            if(button == null)
            {
                throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (button == null
                || eventData.button != PointerEventData.InputButton.Left)
                return;

            Press();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (button == null)
                return;

            Press();
        }

        private bool wasActive;
        private bool wasInteractable;
        private UIButton uiButton;

        private void Update()
        {
            wasActive = button != null && button.IsActive();
            wasInteractable = button != null && button.IsInteractable();
        }
        
        private void Press()
        {
            // Each condition is an AND of last-frame and current state; for example, a button
            // active last frame but inactive now still passes the active check.
            if ((!wasActive && !button.IsActive()) 
                || (!wasInteractable && !button.IsInteractable())
                || button == null)
                return;

            // The collector stays null until Init has been called, and nothing is sent in that
            // case.
            InteractionEventDataCollector?.SendAsync();
        }
    }
}
