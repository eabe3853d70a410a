/// <summary>
/// What an attack does to its targets; GameBattle.Actions applies each.
/// </summary>
public enum Action
{
    Damage,
    Luck,
    Health
}
