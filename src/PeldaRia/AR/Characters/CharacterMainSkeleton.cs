using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.AR.Characters
{
    /// <summary>
    /// Sits on the avatar's root and holds its shared skeleton, filled in on the prefab. Part
    /// prefabs store bone indexes into BonesBike (bike, frame, wheels) or BonesCharacter (all other
    /// parts); ARAvatarSetup rebinds their renderers to these bones.
    /// </summary>
    public class CharacterMainSkeleton : MonoBehaviourWithLog
    {
        public Transform FrontWheelBone;
        public Transform RearWheelBone;
        public Transform[] BonesBike;
        public Transform[] BonesCharacter;

        /// <summary>
        /// Null when the avatar has a single detail level.
        /// </summary>
        public LODGroup LodGroup;
    }
}
