/*
 * Shows at most one tutorial message at a time near the top of the view. The subclass creates the
 * message through CreateMessage, and hiding removes it by destroying its GameObject. The
 * TutorialViewController added in Awake decides when to show and hide.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Sydenor.UI.Training.Tutorial
{
    public abstract class TutorialViewBase : PeldaRia.UI.UIRect
    {
        private const float MessageMinOffset = 245f;
        
        public TutorialViewController Controller { get; private set; }
        
        protected TutorialMessageViewBase displayedMessage;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<TutorialViewController>();
        }

        public void ShowMessage(string text)
        {
            // A show request while a message is already displayed is ignored.
            if (displayedMessage != null) return;

            displayedMessage = CreateMessage();
            displayedMessage.Set(text);

            NeedsLayoutChildren = true;
        }

        public void HideMessage()
        {
            if (displayedMessage == null) return;

            Destroy(displayedMessage.gameObject);

            displayedMessage = null;
        }

        [ExcludeFromCodeCoverage]
        protected abstract TutorialMessageViewBase CreateMessage();

        [ExcludeFromCodeCoverage]
        protected virtual float GetMessageMinOffset()
        {
            return MessageMinOffset;
        }
        
        [ExcludeFromCodeCoverage]
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            if (displayedMessage == null) return;

            // Trims the message to the width minus the offset on both sides, e.g. 1920 minus 2
            // times 245 gives 1430. The message is then centered horizontally, 130 from the top.
            displayedMessage.TrimSize(Width - 2f * GetMessageMinOffset());
            displayedMessage.CenterX = Width / 2f;
            displayedMessage.Top = 130f;
        }
    }
}
