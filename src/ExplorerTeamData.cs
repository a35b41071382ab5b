/*
 * Asset listing a team's resources and the consumption and production definitions passed to the
 * resource updater.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Explorer Team Data", menuName = "Data/Explorer Team")]
public class ExplorerTeamData: ScriptableObject
{
    public ResourceData[] Resources;
    public App.ResourceTimeUpdaterDefinition[] Consumptions;
    public App.ResourceTimeUpdaterDefinition[] Productions;
}
