using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.Tests.PeldaRia.UI
{
    /// <summary>
    /// A UI test's scene: an event system and an 800x600 root view; Dispose destroys them, runs the
    /// frame that destroys them and ends the frame loop (later backend tests run without it).
    /// Subclasses go in the servers' collection: the engine's frames and keys are shared.
    /// </summary>
    public abstract class UITest : IDisposable
    {
        protected readonly EventSystem eventSystem;

        protected readonly UIView screen;

        protected UITest()
        {
            eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            EventSystem.current = eventSystem;
            screen = UIRect.Create<UIView>(null, "screen");
            screen.Size = new Vector2(800f, 600f);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(screen.gameObject);
            UnityEngine.Object.Destroy(eventSystem.gameObject);
            FrameRunner.FixedStep = 0f;
            FrameRunner.RunFrame();
            FrameRunner.Stop();
        }

        protected void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(eventSystem), ExecuteEvents.pointerClickHandler);
        }

        protected static void Press(KeyCode key)
        {
            Input.PressKey(key);
            FrameRunner.RunFrame();
            Input.ReleaseKey(key);
        }
    }
}
