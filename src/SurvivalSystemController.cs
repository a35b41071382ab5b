/// <summary>
/// The station's survival system (energy, oxygen): the same resource keeping as an explorer team.
/// </summary>
public class SurvivalSystemController: ExplorerTeamController
{
}
