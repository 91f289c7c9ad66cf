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

		AnimationClip lastClip;

		/// <summary>
		/// The bounds check uses index, but the lookup uses index + indexOffset, so a non-zero
		/// offset can still go out of range.
		/// </summary>
		public void Play(int index)
		{
			if (animationNames == null || index < 0 || animationNames.Length <= index || animationNames[index] == null || string.IsNullOrWhiteSpace(animationNames[index]))
			{
				return;
			}

			animator.Play(animationNames[index + indexOffset]);
			// This assumes the controller's clips are in the same order as animationNames.
			lastClip = animator.runtimeAnimatorController.animationClips[index + indexOffset];
		}

		public float GetCurrentAnimationLength()
		{
			if (lastClip != null)
			{
				return lastClip.length;
			}
			// 0 is returned until something has played.
			return 0;
		}
	}
}
