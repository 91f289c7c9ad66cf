/*
 * Places the rider model for the virtual partners screen at offset (50, −190, −100), turned 165°
 * about the vertical axis, at size 100.
 */
using Sydenor.UI.Common.Models;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersRiderModelView : RiderModelView
	{
		protected override Vector3 GetModelPosition()
		{
			return new Vector3(50f, -190f, -100f);
		}

		protected override Quaternion GetModelRotation()
		{
			return Quaternion.Euler(0f, 165f, 0f);
		}

		protected override int GetModelSize()
		{
			return 100;
		}
	}
}
