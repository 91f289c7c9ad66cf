/*
 * Plays animator states chosen by index from a serialized name list and remembers the matching
 * clip, so callers can ask how long the last animation runs.
 */
using UnityEngine;

namespace Sydenor.UI.Career
{
	public class AnimatedModelComponent : MonoBehaviour
	{
		[SerializeField]
		Animator animator;
		[SerializeField]
		string[] animationNames;
		[SerializeField]
		int indexOffset;

		/// <summary>
		/// Looked up in the runtime controller's clip array with the same offset index used for the
		/// name, so that array's order must match animationNames. An invalid index leaves the
		/// previous clip in place.
		/// </summary>
		AnimationClip lastClip;

		/// <summary>
		/// The bounds check and the lookup both use index + indexOffset.
		/// </summary>
		public void Play(int index)
		{
			int offsetIndex = index + indexOffset;
			if (animationNames == null || offsetIndex < 0 || animationNames.Length <= offsetIndex || animationNames[offsetIndex] == null || string.IsNullOrWhiteSpace(animationNames[offsetIndex]))
			{
				return;
			}

			animator.Play(animationNames[offsetIndex]);
			lastClip = animator.runtimeAnimatorController.animationClips[offsetIndex];
		}

		/// <summary>
		/// Returns 0 until a Play call succeeds.
		/// </summary>
		public float GetCurrentAnimationLength()
		{
			if (lastClip != null)
			{
				return lastClip.length;
			}
			return 0;
		}
	}
}
