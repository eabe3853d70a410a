/*
 * Serializable data for one attack: which side it targets, what it does and by how much, and the
 * dice total needed to land it.
 */
using UnityEngine;

[System.Serializable]
public class CardAttack 
{
    public string AttackName;
    [TextArea(4,4)] public string AttackDescription;
    public Target Target;
    public Action Action;
    /// <summary>
    /// Luck actions add this with its sign, while Damage and Health cast it to byte first.
    /// </summary>
    public sbyte Value;
    /// <summary>
    /// The minimum dice total, after the attacking card's luck is added, for the attack to succeed.
    /// </summary>
    public byte AttackLuck;

    public CardAttack(string AttackName, string AttackDescription, Target Target, Action Action, sbyte Value, byte AttackLuck)
    {
        this.AttackName = AttackName;
        this.AttackDescription = AttackDescription;
        this.Target = Target;
        this.Action = Action;
        this.Value = Value;
        this.AttackLuck = AttackLuck;
    }
}
