/// <summary>
/// Identifies the teams, with neutral and obstacle entries beside the factions.
/// </summary>
public enum TeamId
{
    NEUTRAL,
    OBSTACLE,
    PLAYER,
    STARCOM,
    LEGION,
    WRAE,
}
