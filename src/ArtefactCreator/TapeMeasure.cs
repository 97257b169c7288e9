/*
 * Unity component that holds one editable float, height, which defaults to 2.
 */
using UnityEngine;

namespace ArtefactCreator
{
    public class TapeMeasure : MonoBehaviour
    {
        public float height = 2f;
    }
}
