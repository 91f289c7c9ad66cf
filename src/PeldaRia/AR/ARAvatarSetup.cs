/*
 * Builds a rider and bike avatar out of part prefabs by rebinding their renderers onto the
 * CharacterMainSkeleton on the same GameObject. Init must run first, because every setup and wheel
 * call reads that skeleton. For each part type the renderers it placed are recorded, so setting up
 * the same type again destroys the previous renderers before adding new ones. A flat list of all
 * renderers and their materials is kept alongside. The colour and texture setters reach parts only
 * through these records, so they affect only parts set up so far.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.AR.Characters;
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARAvatarSetup : MonoBehaviour
	{
		#region Public Variables

		/// <summary>
		/// Returns the live list, so callers see later additions and removals.
		/// </summary>
		public List<Renderer> AllRenderers => allRenderers;
		public List<Material> AllMaterials => allMaterials;

		#endregion

		#region Private Variables

		private readonly List<Renderer> allRenderers = new List<Renderer>();
		private readonly List<Material> allMaterials = new List<Material>();
		/// <summary>
		/// Holds one entry per part type; its AllRenderers are the objects destroyed when that type
		/// is replaced.
		/// </summary>
		private readonly Dictionary<CharacterPartData.PartType, RenderersHolder> usedParts = new Dictionary<CharacterPartData.PartType, RenderersHolder>();

		#endregion

		#region Public Functions

		/// <summary>
		/// Must be called before SetupWheels, SetupModels or GetWheels, since they all dereference
		/// mainSkeleton.
		/// </summary>
		public void Init()
		{
			mainSkeleton = gameObject.GetComponent<CharacterMainSkeleton>();
		}

		/// <summary>
		/// Puts one copy of the wheel prefab on each wheel bone. The copies are recorded in
		/// usedParts under Wheels, so a later call removes them first.
		/// </summary>
		public void SetupWheels(GameObject source)
		{
			// Drops the previous wheels from allRenderers and destroys their GameObjects before
			// placing new ones.
			if (usedParts.TryGetValue(CharacterPartData.PartType.Wheels, out var partsHolder))
			{
				foreach (var usedPart in partsHolder.AllRenderers)
				{
					allRenderers.Remove(usedPart);
					Destroy(usedPart.gameObject);
				}

				usedParts.Remove(CharacterPartData.PartType.Wheels);
			}

			// A null source leaves the avatar with no wheels after the removal above.
			if (source == null)
				return;

			// Each copy starts at its bone's pose and is parented to it, so it follows the bone
			// when it moves.
			var go1 = Instantiate(source, mainSkeleton.FrontWheelBone.position,
				mainSkeleton.FrontWheelBone.rotation, mainSkeleton.FrontWheelBone);
			// Reset to one so the copy takes its scale only from the wheel bone hierarchy.
			go1.transform.localScale = Vector3.one;
			var wheelRenderers = new List<Renderer>(go1.GetComponentsInChildren<Renderer>());

			var go2 = Instantiate(source, mainSkeleton.RearWheelBone.position,
				mainSkeleton.RearWheelBone.rotation, mainSkeleton.RearWheelBone);
			go2.transform.localScale = Vector3.one;
			wheelRenderers.AddRange(go2.GetComponentsInChildren<Renderer>());
			allRenderers.AddRange(wheelRenderers);
			// ChangableRenderers is empty, so the colour and texture setters never touch the
			// wheels.
			usedParts.Add(CharacterPartData.PartType.Wheels, new RenderersHolder
			{
				AllRenderers = wheelRenderers.ToArray(),
				ChangableRenderers = new Renderer[0]
			});
		}

		/// <summary>
		/// Instantiates a part prefab, moves its renderers onto the shared skeleton and then
		/// destroys what is left of the prefab. Any part already recorded under partType is removed
		/// first. A null source only clears that slot. The prefab must carry a CharacterPartData
		/// component.
		/// </summary>
		public void SetupModels(GameObject source, CharacterPartData.PartType partType)
		{
			if (usedParts.TryGetValue(partType, out var partsHolder))
			{
				foreach (var usedPart in partsHolder.AllRenderers)
				{
					allRenderers.Remove(usedPart);
					Destroy(usedPart.gameObject);
				}

				usedParts.Remove(partType);
			}

			if (source == null)
				return;

			// Parented to this transform so the instance shares the avatar's space until its
			// renderers are moved out.
			var go = Instantiate(source, transform.position, transform.rotation, transform);
			go.transform.localScale = Vector3.one;
			var partData = go.GetComponent<CharacterPartData>();

			RenderersHolder renderersHolder = new RenderersHolder();
			var usedRenderers = new List<Renderer>();

			//Find correct bones
			Transform[] bones;
			// Bike, frame and wheel parts bind to the bike bone set. Every other type binds to the
			// character bone set.
			if (partData.ModelPart == CharacterPartData.PartType.Bike ||
			    partData.ModelPart == CharacterPartData.PartType.Frame || partData.ModelPart == CharacterPartData.PartType.Wheels)
				bones = mainSkeleton.BonesBike;
			else
				bones = mainSkeleton.BonesCharacter;

			//LOD handling
			if (mainSkeleton.LodGroup)
			{
				// Part LOD levels from 1 upward are appended to the group's levels shifted down by
				// one, so part level 1 joins group LOD 0. With three part levels, levels 1 and 2
				// go to LOD 0 and LOD 1, and level 0 is not used in this branch.
				var oldLods = mainSkeleton.LodGroup.GetLODs();
				for (var i = 1; i < partData.LodLevels.Length; i++)
				{
					foreach (var lodRenderer in partData.LodLevels[i].LodRenderers)
					{
						// The Contains check keeps a renderer from being listed twice when several
						// levels share it.
						if (!allRenderers.Contains(lodRenderer))
						{
							allRenderers.Add(lodRenderer);
						}
					}

					var renderersList = oldLods[i - 1].renderers.ToList();
					renderersList.AddRange(partData.LodLevels[i].LodRenderers);
					oldLods[i - 1].renderers = renderersList.ToArray();
				}

				// GetLODs returns an array of structs, so the changes only take effect once it is
				// written back here.
				mainSkeleton.LodGroup.SetLODs(oldLods);

				for (var i = 1; i < partData.LodLevels.Length; i++)
				{
					var lodLevel = partData.LodLevels[i];
					foreach (var smr in lodLevel.SkinnedMeshRenderers)
					{
						smr.skinnedMeshRenderer.transform.parent = transform;
						// The new array keeps the renderer's original bone count. The entries
						// listed in indexes are filled from the skeleton by position.
						var newBones = new Transform[smr.skinnedMeshRenderer.bones.Length];
						for (var j = 0; j < smr.indexes.Length; j++)
						{
							newBones[j] = bones[smr.indexes[j]];
						}

						// A negative RootIndex means no root bone was given, so the first remapped
						// bone is used instead.
						var rootBone = smr.RootIndex >= 0 ? bones[smr.RootIndex] : newBones[0];
						smr.skinnedMeshRenderer.rootBone = rootBone;
						smr.skinnedMeshRenderer.bones = newBones;
						usedRenderers.Add(smr.skinnedMeshRenderer);
					}

					for (var j = 0; j < lodLevel.MeshRenderersIndexes.Count; j++)
					{
						// Passing false keeps the renderer's local pose, placing it relative to
						// the target bone.
						lodLevel.MeshRenderers[j].transform.SetParent(bones[lodLevel.MeshRenderersIndexes[j]], false);
						usedRenderers.Add(lodLevel.MeshRenderers[j]);
					}
				}
			}
			//Not LOD handling
			else
			{
				// Without an LOD group, only level 0 of the part is used.
				var lodLevel = partData.LodLevels[0];
				foreach (var lodRenderer in lodLevel.LodRenderers)
				{
					if (!allRenderers.Contains(lodRenderer))
					{
						allRenderers.Add(lodRenderer);
					}
				}

				foreach (var smr in lodLevel.SkinnedMeshRenderers)
				{
					smr.skinnedMeshRenderer.transform.parent = transform;
					var newBones = new Transform[smr.skinnedMeshRenderer.bones.Length];
					for (var j = 0; j < smr.indexes.Length; j++)
					{
						newBones[j] = bones[smr.indexes[j]];
					}

					smr.skinnedMeshRenderer.bones = newBones;
					// Same root rule as the LOD path: a negative RootIndex falls back to the first
					// remapped bone.
					var rootBone = smr.RootIndex >= 0 ? bones[smr.RootIndex] : newBones[0];
					smr.skinnedMeshRenderer.rootBone = rootBone;
					usedRenderers.Add(smr.skinnedMeshRenderer);
				}

				for (var j = 0; j < lodLevel.MeshRenderersIndexes.Count; j++)
				{
					lodLevel.MeshRenderers[j].transform.SetParent(bones[lodLevel.MeshRenderersIndexes[j]], false);
					usedRenderers.Add(lodLevel.MeshRenderers[j]);
				}
			}

			renderersHolder.ChangableRenderers = partData.ChangableMaterialRenderers;
			renderersHolder.AllRenderers = usedRenderers.ToArray();
			// The record is keyed by the prefab's ModelPart, not the partType argument, so the two
			// must match for a later call to find and remove it.
			usedParts.Add(partData.ModelPart, renderersHolder);

			// The used renderers were moved out from under go above, so destroying the instance
			// removes only what is left of the prefab.
			Destroy(go);
			// allMaterials is rebuilt from scratch on every part change. Materials named "gears
			// (Instance)" are left out.
			allMaterials.Clear();
			foreach (var allRenderer in allRenderers)
			{
				allMaterials.AddRange(allRenderer.materials.Where(x => x.name.CompareTo("gears (Instance)") != 0));
			}
		}

		/// <summary>
		/// Hands out the skeleton's wheel bones, not the wheel copies placed on them.
		/// </summary>
		public void GetWheels(ref Transform frontWheel, ref Transform rearWheel)
		{
			frontWheel = mainSkeleton.FrontWheelBone;
			rearWheel = mainSkeleton.RearWheelBone;
		}

		/// <summary>
		/// Sets the texture on every renderer recorded for Jersey, Bibs, Socks and Gloves. Types
		/// not set up yet are skipped.
		/// </summary>
		public void SetTextureJersey(int shaderIDTexture, Texture2D texture)
		{
			if (usedParts.TryGetValue(CharacterPartData.PartType.Jersey, out var partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					// Unity's bool conversion skips renderers that have already been destroyed.
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetTexture(shaderIDTexture, texture);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Bibs, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetTexture(shaderIDTexture, texture);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Socks, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetTexture(shaderIDTexture, texture);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Gloves, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetTexture(shaderIDTexture, texture);
				}
			}
		}

		/// <summary>
		/// Applies the colour to the same four clothing types as SetTextureJersey, on all their
		/// renderers.
		/// </summary>
		public void SetJerseyColor(int shaderIDColor, Color color)
		{
			if (usedParts.TryGetValue(CharacterPartData.PartType.Jersey, out var partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetColor(shaderIDColor, color);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Bibs, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetColor(shaderIDColor, color);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Socks, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetColor(shaderIDColor, color);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Gloves, out partsHolder))
			{
				for (var i = 0; i < partsHolder.AllRenderers.Length; i++)
				{
					if (partsHolder.AllRenderers[i])
						partsHolder.AllRenderers[i].material.SetColor(shaderIDColor, color);
				}
			}
		}

		/// <summary>
		/// Unlike the clothing setters, this touches only the ChangableRenderers of Body and Head.
		/// </summary>
		public void SetBodyColor(int shaderID, Color color)
		{
			if (usedParts.TryGetValue(CharacterPartData.PartType.Body, out var partsHolder))
			{
				for (var i = 0; i < partsHolder.ChangableRenderers.Length; i++)
				{
					if (partsHolder.ChangableRenderers[i])
						partsHolder.ChangableRenderers[i].material.SetColor(shaderID, color);
				}
			}

			if (usedParts.TryGetValue(CharacterPartData.PartType.Head, out partsHolder))
			{
				for (var i = 0; i < partsHolder.ChangableRenderers.Length; i++)
				{
					if (partsHolder.ChangableRenderers[i])
						partsHolder.ChangableRenderers[i].material.SetColor(shaderID, color);
				}
			}
		}

		/// <summary>
		/// Replaces mainTexture on every material of the changeable renderers of one part type. It
		/// does nothing if that type was never set up.
		/// </summary>
		public void SetOtherPartTexture(CharacterPartData.PartType bodyPart, Texture2D texture)
		{
			if (usedParts.TryGetValue(bodyPart, out var partsHolder))
			{
				for (var i = 0; i < partsHolder.ChangableRenderers.Length; i++)
				{
					if (partsHolder.ChangableRenderers[i])
					{
						foreach (var material in partsHolder.ChangableRenderers[i].materials)
						{
							material.mainTexture = texture;
						}
					}
				}
			}
		}

		#endregion

		#region Private Variables

		private CharacterMainSkeleton mainSkeleton;

		/// <summary>
		/// AllRenderers lists the renderers a part placed and owns. ChangableRenderers lists the
		/// subset that the colour and texture setters target.
		/// </summary>
		private struct RenderersHolder
		{
			public Renderer[] AllRenderers;
			public Renderer[] ChangableRenderers;
		}

		#endregion
	}
}
