/*
 * Runs the draft before a battle. Each card on the common table becomes a button that moves it to
 * the player's side, or back to the table, and each player pick lets the enemy draw random cards
 * under its own HP cap. The MajorHP totals are recounted after every move and limit picks against
 * maxHP. The start button is enabled only while both sides hold a card, and StartGame passes both
 * lists to GameBattle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChoiceCardCreate : MonoBehaviour
{
    [Header("Cards")]
    [SerializeField] private List<GameObject> cards;
     
    [Header("Tables")]
    [SerializeField] private Transform commonTableCards;
    [SerializeField] private Transform userTableCards;
    [SerializeField] private Transform enemyTableCards;

    [Header("MajorHP")]
    [SerializeField] private MajorHP PlayerMajorHP;
    [SerializeField] private MajorHP EnemyMajorHP;

    [Header("TheOther")]
    [SerializeField] private GameBattle gameBattle;
    [SerializeField] private Button gameButton;

    /// <summary>
    /// allCards is the pool still on the common table, and userCards and enemyCards are the two
    /// drafted sides.
    /// </summary>
    private List<GameObject> allCards;
    private List<GameObject> userCards;
    private List<GameObject> enemyCards;

    /// <summary>
    /// Guards CreateCards, so click listeners are added only on the first StartChoice call.
    /// </summary>
    private bool cardsCreated;

    public void StartChoice()
    {
        CreateCards();
        PlayerMajorHP.CountMajorHP(userCards);
        EnemyMajorHP.CountMajorHP(enemyCards);

        gameButton.interactable = false;
    }

    /// <summary>
    /// Moves every drafted card back to the common table and the pool, clearing the user flag on
    /// the player's cards. Both side lists are created here if they do not exist yet.
    /// </summary>
    public void ClearBoards()
    {
        if (userCards == null || enemyCards == null)
        {
            userCards = new List<GameObject>();
            enemyCards = new List<GameObject>();
        }

        foreach (var card in userCards)
        {
            card.GetComponent<CardCreate>().newCard.User = false;
            card.transform.SetParent(commonTableCards, false);
            allCards.Add(card);
        }

        foreach (var card in enemyCards)
        {
            card.transform.SetParent(commonTableCards, false);
            allCards.Add(card);
        }

        userCards.Clear();
        enemyCards.Clear();
    }
    
    public void StartGame()
    {
        gameBattle.StartGame(userCards, enemyCards);
    }

    private void CreateCards()
    {
        if (!cardsCreated)
        {
            allCards = new List<GameObject>();
            userCards = new List<GameObject>();
            enemyCards = new List<GameObject>();

            // allCards now refers to the serialized cards list itself, so removing a card from the
            // pool also removes it from cards.
            allCards = cards;

            foreach (GameObject card in allCards)
            {
                card.GetComponent<CardCreate>().Create();
                card.GetComponent<StatsPrint>().RefreshCardInfo();

                // The lambda captures card, so each button acts on its own card.
                card.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // A pool card is taken only if it fits under the player's maxHP. For example,
                    // with currentHP 20 and maxHP 30, a card with HP 12 is refused and a card with
                    // HP 10 is taken. A refused pool card falls through to the else-if, which does
                    // nothing because the card is not in userCards.
                    if (allCards.Contains(card) && PlayerMajorHP.currentHP + card.GetComponent<CardCreate>().newCard.HP <= PlayerMajorHP.maxHP)
                    {
                        userCards.Add(card);
                        allCards.Remove(card);
                        card.transform.SetParent(userTableCards, false);
                        PlayerMajorHP.CountMajorHP(userCards);

                        // The enemy draws after each player pick unless its total already equals
                        // its maxHP.
                        if (EnemyMajorHP.currentHP != EnemyMajorHP.maxHP)
                        {
                            EnemyChoice();
                        }
                    }
                    else if(userCards.Contains(card))
                    {
                        // Clicking a card already on the player's side returns it to the pool, and
                        // the enemy keeps whatever it drew.
                        allCards.Add(card);
                        userCards.Remove(card);
                        card.transform.SetParent(commonTableCards, false);
                        PlayerMajorHP.CountMajorHP(userCards);
                    }

                    CheckGame();
                });
            }

            cardsCreated = true;
        }
    }
    
    private void CheckGame()
    {
        if (userCards.Count > 0 && enemyCards.Count > 0)
        {
            gameButton.interactable = true;
        }
        else
        {
            gameButton.interactable = false;
        }
    }

    /// <summary>
    /// Shuffles a copy of the pool by random Guid keys, then takes each card in turn that fits
    /// under the enemy's maxHP. The loop walks the copy because allCards loses each card that is
    /// taken.
    /// </summary>
    private void EnemyChoice()
    {
        List<GameObject> allCardsForRandom = new List<GameObject>();

        foreach (var item in allCards)
        {
            allCardsForRandom.Add(item);
        }

        allCardsForRandom = allCardsForRandom.OrderBy(x => Guid.NewGuid()).ToList();

        for (int i = 0; i < allCardsForRandom.Count; i++)
        {
            if (EnemyMajorHP.currentHP + allCardsForRandom[i].GetComponent<CardCreate>().newCard.HP <= EnemyMajorHP.maxHP)
            {
                enemyCards.Add(allCardsForRandom[i]);
                allCards.Remove(allCardsForRandom[i]);
                allCardsForRandom[i].transform.SetParent(enemyTableCards, false);
                EnemyMajorHP.CountMajorHP(enemyCards);

                // Drawing stops once the enemy total is within 10 of the player's. For example, a
                // player total of 25 and an enemy total of 16 give 25 - 16 = 9, so drawing stops.
                // An enemy total above the player's gives a negative difference and also stops it.
                if (PlayerMajorHP.currentHP - EnemyMajorHP.currentHP <= 10)
                {
                    break;
                }
            }
        }
    }
}
