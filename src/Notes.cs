/*
 * Holds free-form text notes editable in the Unity Inspector.
 */
using UnityEngine;

public class Notes : MonoBehaviour
{
    [TextArea(20, 1000)]
    public string notes = "- Add notes here";
}
