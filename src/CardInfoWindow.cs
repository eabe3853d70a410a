/*
 * Fills a detail window from whichever CardCreate was assigned to card: its picture, name,
 * description, HP, luck and one row per attack. StatsPrint.FullInfoButton assigns card and then
 * calls PrintInfo.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardInfoWindow : MonoBehaviour
{
    [Header("CardInfo")]
    [SerializeField] private TextMeshProUGUI cardName;
    [SerializeField] private TextMeshProUGUI cardDescription;
    [SerializeField] private TextMeshProUGUI cardHP;
    [SerializeField] private TextMeshProUGUI cardLuck;

    [Header("AttackesInfo")]
    [SerializeField] private TextMeshProUGUI[] nameAttack;
    [SerializeField] private TextMeshProUGUI[] luckAttack;
    [SerializeField] private TextMeshProUGUI[] descriptionAttack;

    [Header("CardImage")]
    [SerializeField] private Image cardImage;

    public CardCreate card;

    /// <summary>
    /// Needs Create to have run on the card, so that newCard exists. The three row arrays must also
    /// hold at least as many entries as the card has attacks. The length of nameAttack sets how
    /// many rows are emptied.
    /// </summary>
    public void PrintInfo()
    {
        this.cardImage.sprite = card.imageCard.sprite;
        cardName.text = card.newCard.Name;
        cardDescription.text = card.newCard.Description;

        cardHP.text = card.newCard.HP.ToString();
        cardLuck.text = card.newCard.Luck.ToString();

        // For a card with 2 attacks and 3 rows, rows 0 and 1 are filled here and row 2 is emptied
        // below.
        for (int i = 0; i < card.attacks.Length; i++)
        {
            nameAttack[i].text = card.attacks[i].AttackName;
            luckAttack[i].text = card.attacks[i].AttackLuck.ToString(); 
            descriptionAttack[i].text =card.attacks[i].AttackDescription;
        }

        // Rows beyond the card's attacks are emptied, so that they show no other card's attack.
        for (int i = card.attacks.Length; i < nameAttack.Length; i++)
        {
            nameAttack[i].text = "";
            luckAttack[i].text = "";
            descriptionAttack[i].text = "";
        }
    }
}
