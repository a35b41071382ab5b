/*
 * Asset holding the range from which DoorController picks its opening duration.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Door Data", menuName = "Data/Door")]
public class DoorData: ScriptableObject
{
    public FloatRange OpeningDuration;
}
