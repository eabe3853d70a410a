/// <summary>
/// Whom an attack aims at, seen from the side that uses it.
/// </summary>
public enum Target
{
    Enemy,
    Ally,
    AllEnemies,
    AllAllies
}
