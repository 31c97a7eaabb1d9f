/*
 * Asset describing one technology by id, display name and description.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Technology", menuName = "Technology")]
public class Technology : ScriptableObject {
    public string techId;
    public string techName;
    [TextArea(3, 5)]
    public string description;
}
