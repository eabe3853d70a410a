/*
 * Sums the HP of one side's cards into currentHP and shows it against maxHP. ChoiceCardCreate uses
 * these two values to cap drafting, and GameBattle uses them to cap healing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MajorHP : MonoBehaviour
{
    [SerializeField]private TextMeshProUGUI majorTextHP;
    
    public byte maxHP;
    public byte currentHP;

    public void CountMajorHP(List<GameObject> cards)
    {
        // The total is rebuilt from zero on each call, so an empty list shows 0.
        currentHP = 0;

        if (cards.Count != 0)
        {
            foreach (var card in cards)
            {
                currentHP += card.GetComponent<CardCreate>().newCard.HP;
            }
        }

        PrintMajorHP();
    }

    public void PrintMajorHP()
    {
        this.majorTextHP.text = string.Format("HP: {0}/{1}", currentHP, maxHP);
    }
}
