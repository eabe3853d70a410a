/*
 * Runs the battle. StartGame clones the drafted cards onto two tables, and the player then clicks
 * one of their cards to open its attacks, picks an attack and, for single-target attacks, clicks a
 * target. Each attack rolls every die in turn with a delay and adds the attacking card's luck; it
 * succeeds if the total reaches the attack's luck value, and Actions then applies damage, luck or
 * healing. The enemy then answers with a random card and attack. Card click listeners are rebuilt
 * after each step, because the same buttons both select an attacker and choose a target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameBattle : MonoBehaviour
{
    [Header("Attacks")]
    [SerializeField]private List<GameObject> attacks;
    [SerializeField]private AttacksPrint attacksInfo;
    
    [SerializeField]private GameObject menuAttacks;

    [Header("Dices")]
    [SerializeField]private List<Dice> dices;
    [SerializeField]private DicePanel dicePanel;
    [SerializeField]private ResultDicesWindow diceWindow;

    [Header("MajorHP")]
    [SerializeField]private MajorHP majorUserHP;
    [SerializeField]private MajorHP majorEnemyHP;

    [Header("Tables")]
    [SerializeField]private Transform enemyTable;
    [SerializeField]private Transform userTable;

    [Header("TheOthers")]
    [SerializeField]private EndGameWindow endGameWindow;
    /// <summary>
    /// Seconds to wait between dice and between the later dice steps, so a roll of n dice waits n +
    /// 3 times this value.
    /// </summary>
    [SerializeField]private byte diceDelay;

    private System.Random randomize;

    /// <summary>
    /// Refers to userCards or enemyCards themselves, not a copy. The Health branch of Actions
    /// compares it by reference to choose which side's cap applies.
    /// </summary>
    private List<GameObject> currentTarget;
    private List<GameObject> userCards;
    private List<GameObject> enemyCards;

    /// <summary>
    /// Index into userCards of the card the player last clicked, and -1 until a card is chosen.
    /// </summary>
    private sbyte selectedCardID;

    /// <summary>
    /// idDices counts the dice already rolled in the current roll, and scores is that roll's
    /// running total; DropDices resets both.
    /// </summary>
    private byte idDices;
    private short scores;

    /// <summary>
    /// True while the player may open the attack menu. It is cleared when a player attack starts
    /// and set again when the enemy's reply resolves.
    /// </summary>
    private bool userTurn;

    public void StartGame(List<GameObject> userCards, List<GameObject> enemyCards)
    {
        selectedCardID = -1;
        scores = 0;
        idDices = 0; 
        userTurn = true;

        // Clears whatever remains on both tables from an earlier battle.
        for (int i = userTable.childCount - 1; i >= 0; i--)
        {
            Destroy(userTable.GetChild(i).gameObject);
        }

        for (int i = enemyTable.childCount - 1; i >= 0; i--)
        {
            Destroy(enemyTable.GetChild(i).gameObject);
        }
    
        // The lists and the random source are made on the first battle and reused in later
        // battles.
        if (this.userCards == null)
        {
            randomize = new System.Random();
            this.userCards = new List<GameObject>();
            this.enemyCards = new List<GameObject>();
        }
        
        // Cards must exist before the info refresh, the listeners and the HP totals, all of which
        // read them.
        CreateCards(userCards, enemyCards);
        RefreshCardInfo();
        PurposeAttacks();
        PrintMajorHP();

        foreach (var dice in dices)
        {
            dice.ClearRandom();
        }
        dicePanel.ClearMajorText();
        menuAttacks.SetActive(false);
    }
    
    /// <summary>
    /// The objects passed in serve only as templates. Each one is instantiated onto its table, and
    /// the clone gets its own Card from Create, so battle damage leaves the drafted objects
    /// untouched. Only the user clones get User set to true.
    /// </summary>
    private void CreateCards(List<GameObject> userCards, List<GameObject> enemyCards)
    {
        foreach (var item in this.userCards)
        {
            Destroy(item);
        }
        
        foreach(var card in this.enemyCards)
        {
            Destroy(card);
        }

        this.userCards.Clear();
        this.enemyCards.Clear();

        foreach (var item in userCards) 
        {
            GameObject userCard = Instantiate(item, userTable);
            this.userCards.Add(userCard);
            userCard.GetComponent<CardCreate>().Create();
            userCard.GetComponent<CardCreate>().newCard.User = true;
        }

        foreach (var card in enemyCards)
        {
            GameObject enemCard =Instantiate(card, enemyTable);
            this.enemyCards.Add(enemCard);
            CardCreate cardCreate = enemCard.GetComponent<CardCreate>();
            if(cardCreate != null)
            {
                enemCard.GetComponent<CardCreate>().Create();
            }
        }
    }
    
    #region aims

    /// <summary>
    /// A group attack from the selected user card fires at once, without a target click. On a
    /// successful roll it applies Actions to every card of the chosen side, and it passes the turn
    /// to the enemy whether or not the roll succeeds.
    /// </summary>
    public void MultiAim(CardAttack source)
    {
        CurrentTarget(source, true);
        ClearListeners(currentTarget);
        userTurn = false;

            // selectedCardID was set by the card click that opened the attack menu.
            StartCoroutine(DropDices(source.AttackLuck, userCards[selectedCardID].GetComponent<CardCreate>().newCard.Luck, (bool success) =>
            {
                if (success)
                {
                    foreach (var target in currentTarget)
                    {
                        Actions(source, target);            
                    }
                }

                // Dead cards are dropped before PurposeAttacks rebuilds the attacker listeners, so
                // only living user cards get listeners.
                RefreshCardInfo();
                CheckOnDeathCard();
                PurposeAttacks();
                PrintMajorHP();
                ChangeTurn();
            }));

    }

    /// <summary>
    /// Turns each card of the targeted side into a target button. The first click rolls the dice,
    /// applies Actions to that one card on success and passes the turn to the enemy.
    /// </summary>
    public void SingleAim(CardAttack source)
    {
        CurrentTarget(source, true);
        foreach (var card in currentTarget)
        {
            card.GetComponent<Button>().onClick.AddListener(() =>
            {
                userTurn = false;
                // Clearing the listeners here stops a second target click from starting another
                // roll.
                ClearListeners(currentTarget);

                StartCoroutine(DropDices(source.AttackLuck, userCards[selectedCardID].GetComponent<CardCreate>().newCard.Luck, (bool success) =>
                {
                    if (success)
                    {
                        Actions(source, card);
                        RefreshCardInfo();
                        CheckOnDeathCard();
                        PrintMajorHP();
                    }

                    PurposeAttacks();
                    ChangeTurn();
                }));
            });
        }
    }

    private void Actions(CardAttack source, GameObject target) {
            if (source.Action == Action.Damage)
            {
                // Damage subtracts Value and floors HP at 0. For example, HP 5 hit for 8 gives 5 -
                // 8 = -3 in int arithmetic, so HP becomes 0, which CheckOnDeathCard treats as
                // dead.
                if (target.GetComponent<CardCreate>().newCard.HP - (byte)source.Value> 0)
            {
                    target.GetComponent<CardCreate>().newCard.HP -= (byte)source.Value;
                }
                else
                {
                    target.GetComponent<CardCreate>().newCard.HP = 0;
                }
            }
            else if (source.Action == Action.Luck)
            {
                // Luck is kept within -5 to 5. For example, luck 4 plus 3 gives 7, which is out of
                // range, so luck is set to 5; luck -4 minus 3 gives -7 and becomes -5.
                if (target.GetComponent<CardCreate>().newCard.Luck + source.Value <= 5 && target.GetComponent<CardCreate>().newCard.Luck + source.Value >= -5)
                {
                    target.GetComponent<CardCreate>().newCard.Luck += source.Value;
                }
                else
                {
                    if (source.Value > 0)
                    {
                        target.GetComponent<CardCreate>().newCard.Luck = 5;
                    }
                    else
                    {
                        target.GetComponent<CardCreate>().newCard.Luck = -5;
                    }
                }
            }
            else if (source.Action == Action.Health)
            {
                // Recounted first, so that a group heal caps each card against what the cards before it
                // already gained.
                PrintMajorHP();

                // The side's total is capped at its maxHP. For example, with maxHP 30 and
                // currentHP 26, a heal of 6 would pass the cap, so the card gains only 30 - 26 =
                // 4.
                if (currentTarget == userCards)
                {
                    if ((byte)source.Value + majorUserHP.currentHP <= majorUserHP.maxHP)
                    {
                        target.GetComponent<CardCreate>().newCard.HP += (byte)source.Value;
                    }
                    else
                    {
                        target.GetComponent<CardCreate>().newCard.HP += (byte)(majorUserHP.maxHP - majorUserHP.currentHP);
                    }
                }
                else
                {
                    if ((byte)source.Value + majorEnemyHP.currentHP <= majorEnemyHP.maxHP)
                    {
                        target.GetComponent<CardCreate>().newCard.HP += (byte)source.Value;
                    }
                    else
                    {
                        target.GetComponent<CardCreate>().newCard.HP += (byte)(majorEnemyHP.maxHP - majorEnemyHP.currentHP);
                    }
                }
            }
    }
    
    /// <summary>
    /// isUser decides the point of view: for the enemy, Enemy targets mean the user's cards. Only
    /// the user path clears click listeners, on both sides, so that no card keeps the targets of an
    /// earlier attack.
    /// </summary>
    private void CurrentTarget(CardAttack source, bool isUser)
    {
        if (isUser)
        {
            if (source.Target == Target.Ally || source.Target == Target.AllAllies)
            {
                ClearListeners(enemyCards);
                ClearListeners(userCards);
                currentTarget = userCards;
            }
            else
            {
                // PurposeAttacks turns the user cards back into attacker buttons, after an earlier
                // Ally selection made them targets.
                PurposeAttacks();
                ClearListeners(enemyCards);
                currentTarget = enemyCards;
            }
        }
        else
        {
            if (source.Target == Target.Enemy || source.Target == Target.AllEnemies)
            {
                // Enemy attacks flip the point of view: Enemy and AllEnemies hit the user's cards,
                // and any other target hits the enemy's own cards.
                currentTarget = userCards;
            }
            else
            {
                currentTarget = enemyCards;
            }
        }
    }

    private void ClearListeners(List<GameObject> buttons)
    {
        foreach(GameObject card in buttons)
        {
            card.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
    #endregion

    #region physical actions

    #region checking

    /// <summary>
    /// Defeat is checked before victory, so if both sides are empty the player loses.
    /// </summary>
    private void CheckOnDefeat()
    {
        if (userCards.Count == 0)
        {
            endGameWindow.gameObject.SetActive(true);
            endGameWindow.Lose();
        }else if (enemyCards.Count == 0)
        {
            endGameWindow.gameObject.SetActive(true);
            endGameWindow.Win();
        }
    }

    /// <summary>
    /// Each card at 0 HP is disabled and removed from its list but stays on the table. The i-- step
    /// revisits the index that the next card moved into. Listeners and the end check are redone
    /// after each removal.
    /// </summary>
    private void CheckOnDeathCard()
    {
        for (int i = 0; i < userCards.Count; i++)
        {
            if (userCards[i].GetComponent<CardCreate>().newCard.HP == 0)
            {
                userCards[i].GetComponent<Button>().interactable = false;
                userCards.RemoveAt(i);
                i--;
                PurposeAttacks();
                CheckOnDefeat();
            }
        }

        for (int i = 0; i < enemyCards.Count; i++)
        {
            if (enemyCards[i].GetComponent<CardCreate>().newCard.HP == 0) 
            {
                enemyCards[i].GetComponent<Button>().interactable = false;
                enemyCards.RemoveAt(i);
                i--;
                PurposeAttacks();
                CheckOnDefeat();
            }
        }
    }

    #endregion

    #region dices


    /// <summary>
    /// Hides the attack menu, resets the roll state and waits for DiceRolls. The result window and
    /// onComplete then run before the dice faces are cleared.
    /// </summary>
    private IEnumerator DropDices(byte attackLuck, short cardLuck, Action<bool> onComplete)
    {
        menuAttacks.SetActive(false);

        idDices = 0;
        scores = 0;

        // Yielding on the nested coroutine makes the callback wait for all dice and for the luck
        // bonus.
        yield return StartCoroutine(DiceRolls(attackLuck, cardLuck));
        onComplete(CheckLuck(attackLuck));

        foreach (var dice in dices)
        {
            dice.ClearRandom();
        }
        dicePanel.ClearMajorText();
    }

    /// <summary>
    /// Rolls one die per delay until idDices reaches the number of dice. It then shows the card's
    /// luck, adds it to the total and shows the new total. For example, dice of 4 and 5 with luck
    /// -2 show 9 and then 7.
    /// </summary>
    private IEnumerator DiceRolls(byte attackLuck, short cardLuck)
    {
        while (idDices != dices.Count) 
        {
            yield return new WaitForSeconds(diceDelay);
            CountScores();
        }
        yield return new WaitForSeconds(diceDelay);

        dicePanel.PrintBonusText(cardLuck);

        yield return new WaitForSeconds(diceDelay);

        dicePanel.ClearBonusText();
        scores += cardLuck;
        dicePanel.PrintMajorText(scores);

        yield return new WaitForSeconds(diceDelay);
    }

    private void CountScores()
    {
        scores += dices[idDices].DropDice();
        dicePanel.PrintMajorText(scores);
        idDices++;
    }
    
    /// <summary>
    /// The roll succeeds when the total reaches the threshold. For example, a total of 7 against an
    /// AttackLuck of 7 succeeds, and against 8 it fails.
    /// </summary>
    private bool CheckLuck(byte attackLuck)
    {
        if(scores >= attackLuck)
        {
            diceWindow.PrintResult(true);
            return true;
        }
        else
        {
            diceWindow.PrintResult(false);
            return false;
        }
    }
    #endregion

    /// <summary>
    /// The enemy answers only after a player action has cleared userTurn, and only if it has cards
    /// left.
    /// </summary>
    private void ChangeTurn()
    {
        if (!userTurn && enemyCards.Count != 0)
        {
            menuAttacks.SetActive(false);
            EnemyTurn();
        }
    }
    /// <summary>
    /// Picks a random enemy card and one of its attacks; because the upper bound of Next is
    /// exclusive, each index is valid. Group attacks hit every card in currentTarget, and other
    /// attacks hit one random card of it.
    /// </summary>
    private void EnemyTurn()
    {
        GameObject randomCard = enemyCards[randomize.Next(enemyCards.Count)];
        CardAttack currentAttack = randomCard.GetComponent<CardCreate>().attacks[randomize.Next(0, randomCard.GetComponent<CardCreate>().attacks.Length)];
        CurrentTarget(currentAttack, false);

        StartCoroutine(DropDices(currentAttack.AttackLuck, randomCard.GetComponent<CardCreate>().newCard.Luck, (bool success) =>
        {
            if (success)
            {
                if (currentAttack.Target == Target.AllAllies || currentAttack.Target == Target.AllEnemies)
                {
                    foreach(var target in currentTarget)
                    {
                        Actions(currentAttack, target);
                    }
                }
                else
                {
                    Actions(currentAttack, currentTarget[randomize.Next(0, currentTarget.Count)]);
                }

                PrintMajorHP();
                RefreshCardInfo();
                CheckOnDeathCard();
            }

            // The player regains control whether the roll hit or missed.
            userTurn = true;
        }));
    }

    private void RefreshCardInfo()
    {
        for (int i = 0; i < userCards.Count;i++)
        {
            userCards[i].GetComponent<StatsPrint>().RefreshCardInfo();
        }

        for (int i = 0; i < enemyCards.Count;i++)
        {
            enemyCards[i].GetComponent<StatsPrint>().RefreshCardInfo();
        }
    }

    private void PrintMajorHP()
    {
        majorUserHP.CountMajorHP(userCards);
        majorEnemyHP.CountMajorHP(enemyCards);
    }

    /// <summary>
    /// Makes each user card an attacker button. A click opens the attack menu, records the card's
    /// index and loads its attacks into the slot buttons, which ChangeAttack wires to SingleAim or
    /// MultiAim.
    /// </summary>
    private void PurposeAttacks()
    {
        foreach (var card in userCards)
        {
            card.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        for (byte i = 0; i < userCards.Count; i++)
        {
            // A per-iteration copy of the index is captured, because a C# for loop shares one
            // variable, and a lambda capturing i would see its final value.
            byte cardIndexForLambda = i;

            userCards[cardIndexForLambda].GetComponent<Button>().onClick.AddListener(() =>
            {
                AttackPanel();
                // Enemy cards lose any target listeners left from an attack that was picked but
                // not fired.
                ClearListeners(enemyCards);

                selectedCardID = (sbyte)cardIndexForLambda;

                for (int j = 0; j < attacks.Count; j++)
                {
                    // Attack slots beyond the card's attack count are hidden, so that they offer no
                    // other card's attack.
                    attacks[j].SetActive(j < userCards[cardIndexForLambda].GetComponent<CardCreate>().attacks.Length);
                    if (j < userCards[cardIndexForLambda].GetComponent<CardCreate>().attacks.Length)
                    {
                        attacks[j].GetComponent<CardCreateAttack>().attack = userCards[cardIndexForLambda].GetComponent<CardCreate>().attacks[j];
                        attacks[j].GetComponent<CardCreateAttack>().ChangeAttack();
                    }
                }
                attacksInfo.RefreshAttackInfo();
            });
        }
    }

    /// <summary>
    /// The menu opens only on the player's turn. A card click during the enemy's reply still
    /// records the card and reloads the slots.
    /// </summary>
    private void AttackPanel()
    {
        if (!menuAttacks.activeSelf && userTurn)
        {
            menuAttacks.SetActive(true);
        }
    }
    #endregion
}
