using UnityEngine;

/// <summary>
/// Asset describing a machine: how it may be used and what it uses and makes while running.
/// </summary>
[CreateAssetMenu(fileName = "Machine Data", menuName = "Data/Machine")]
public class MachineData: ScriptableObject
{
    public string ShortName;
    public bool CanBeSwitchedOnOff;
    public bool NeedEnergyToBeActive;
    public bool CanBeActivatedOnlyOnce;
    public bool IsArtifact;
    public bool IsExit;
    public App.ResourceTimeUpdaterDefinition[] Consumptions;
    public App.ResourceTimeUpdaterDefinition[] Productions;
}
