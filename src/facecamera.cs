/*
 * Declares an empty component that runs in edit mode and adds no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class facecamera : MonoBehaviour {
}
