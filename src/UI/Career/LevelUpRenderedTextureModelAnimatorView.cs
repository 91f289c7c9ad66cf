/*
 * Places the LevelUp prefab in an 800×800 render texture on layer 23, with a 60-degree perspective
 * camera and two directional lights, the second of them at intensity 0.
 */
using UnityEngine;

namespace Sydenor.UI.Career
{
	public class LevelUpRenderedTextureModelAnimatorView : RenderedTextureModelAnimatorView
	{
		protected override void Initialize()
		{
			base.Initialize();

			// base.Initialize runs first, so Setup applies its values to an already initialized
			// raw image view.
			Setup("LevelUp Animated Model", "AnimatedObjects/LevelUp/LevelUp",
				new Vector2Int(800, 800), new Vector3(-150, 0, 0), new Vector3(0, 90, 0),
				23,
				new CameraSetup(60, new Vector3(2.610f, -0.295f, 0.000f), new Vector3(0, 270, 0)),
				new LightSetup[]
				{
					new LightSetup(LightType.Directional, 1, new Vector3(1, 10, -1), new Vector3(34.012100f, 278.279970f, 280.062500f)),
					new LightSetup(LightType.Directional, 0, new Vector3(1, 10, -1), new Vector3(60, 260, 260)),
				});
		}
	}
}
