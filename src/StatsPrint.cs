/*
 * Shows a card's name, HP and luck on the card itself. FullInfoButton sends the card to the shared
 * info window for the full view.
 */
using TMPro;
using UnityEngine;

public class StatsPrint : MonoBehaviour
{
    [Header("InfoAttack")]
    [SerializeField]private TextMeshProUGUI Name;
    [SerializeField]private TextMeshProUGUI HP;
    [SerializeField]private TextMeshProUGUI Luck;
    [Header("LinkOnCardInfoWindow")]
    [SerializeField]private CardInfoWindow cardInfoWindow;

    private Card card;
    public void RefreshCardInfo()
    {
        // The Card is looked up once and kept, so it must exist by the first refresh. A later
        // Create call on the same object is not picked up here.
        if (card == null)
        {
            this.card = GetComponent<CardCreate>().newCard;
        }

        Name.text = card.Name;
        HP.text = System.Convert.ToString(card.HP);
        Luck.text = System.Convert.ToString(card.Luck);
    }

    public void FullInfoButton()
    {
        cardInfoWindow.card = transform.GetComponent<CardCreate>();
        cardInfoWindow.PrintInfo();
    }
}
