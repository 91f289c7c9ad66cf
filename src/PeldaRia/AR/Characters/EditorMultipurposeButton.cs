/*
 * Declares an empty MonoBehaviour that adds no fields or behaviour of its own.
 */
using UnityEngine;

namespace PeldaRia.AR.Characters
{
    public class EditorMultipurposeButton : MonoBehaviour
    {
    }
}
