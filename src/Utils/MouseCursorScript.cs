using System;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.Utils
{
	// Shows mouse cursor on mouse movement and hides it after timeout
    public class MouseCursorScript : MonoBehaviourWithLog
    {
		// Delay between last mouse motion and cursor hiding
		private const float TimeoutSeconds = 10;

		// Last horizonal position of mouse pointer
		private float lastPositionX = float.MinValue;
		// Last vertical position of mouse pointer
		private float lastPositionY = float.MinValue;
		// Indicates whether cursor is visible
		private bool cursorVisible = true;
		// Time of last mouse movement
		private long lastMouseMovement = long.MinValue;
		// Indicate if mouse moved during the last iteraiton
		private bool mouseMoved;

		private void Update()
		{
			// Script is useless if there is no mouse
			if (!Input.mousePresent)
			{
				// Destroying only this component disables the auto-hide for the rest of the scene;
				// OnDestroy then leaves the cursor visible.
				Destroy(this);
				return;
			}

			var mousePosition = Input.mousePosition;

			// Reset every frame so a pointer that stops moving falls through to the timeout branch
			// on the next frame.
			mouseMoved = false;

			if (mousePosition.x != lastPositionX)
			{
				lastPositionX = mousePosition.x;
				mouseMoved = true;
			}

			if (mousePosition.y != lastPositionY)
			{
				lastPositionY = mousePosition.y;
				mouseMoved = true;
			}

			if (mouseMoved)
			{
				// UTC ticks are used so the timeout ignores Unity time scaling and local clock
				// changes.
				lastMouseMovement = DateTime.UtcNow.Ticks;

				if (!cursorVisible)
				{
					Cursor.visible = cursorVisible = true;
					log.Info("Show cursor");
				}
			}
			else
			{
				// Starting from long.MinValue, the sum stays far below now, so the cursor hides
				// unless the mouse has moved in the last 10 seconds.
				bool cursorShouldBeVisible = lastMouseMovement + TimeSpan.FromSeconds(TimeoutSeconds).Ticks > DateTime.UtcNow.Ticks;

				if (cursorVisible != cursorShouldBeVisible)
				{
					log.Info("Hide cursor");
					Cursor.visible = cursorVisible = false;
				}
			}
		}

		private void OnDestroy()
		{
			// Reset cursor icon
			if (Input.mousePresent)
				Cursor.visible = true;
		}
    }
}
