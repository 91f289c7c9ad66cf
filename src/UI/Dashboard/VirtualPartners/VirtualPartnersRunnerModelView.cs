/*
 * Places the runner model for the virtual partners screen at offset (60, −190, −100), turned 165°
 * about the vertical axis, at size 90.
 */
using Sydenor.UI.Common.Models;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersRunnerModelView : RunnerModelView
	{
		protected override Vector3 GetModelPosition()
		{
			return new Vector3(60f, -190f, -100f);
		}

		protected override Quaternion GetModelRotation()
		{
			return Quaternion.Euler(0f, 165f, 0f);
		}

		protected override int GetModelSize()
		{
			return 90;
		}
	}
}
