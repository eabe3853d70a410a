/*
 * Holds a card's inspector-set stats, picture and attacks. Each Create call builds a fresh Card
 * from those stats and replaces the earlier one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardCreate : MonoBehaviour
{
    [SerializeField]private string Name;
    [TextArea(10, 10)][SerializeField]private string Description;
    [SerializeField]private byte HP;
    [SerializeField]private sbyte Luck;
    [SerializeField]private bool User;

    public Image imageCard;
    public CardAttack[] attacks;
    public Card newCard;

    /// <summary>
    /// Other components read newCard, so Create must run before they touch the card.
    /// </summary>
    public void Create()
    {
        newCard = new Card(Name, Description, HP, Luck, User);
    }
}
