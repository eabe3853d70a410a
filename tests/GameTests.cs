/*
 * Plays the game through the scene that Scene builds, by clicking paths and reading texts back.
 * xUnit makes a new instance for each test, so the constructor gives every test a fresh tree. The
 * simulated clock, its waiting list and Application.quitting are static and carry over between
 * tests. Choose and Battle set a test up: they set the enemy's budget, click Play and the cards,
 * click Start, then replace the random sources with Loaded. Attack clicks a card, one of its
 * attacks and an optional target, and returns Click's report for At to search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and the simulated clock are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the scene that example/ builds, by its clicks. The enemy's budget is set
/// so that it can only take the Mage, and the dice are loaded, so that no outcome is left to chance.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Build replaces Scene.Roots, so no objects leak from the previous test.
    /// </summary>
    public GameTests()
    {
        Scene.Build();
    }

    // Open the card choice
    [Fact]
    public void PlayShowsEveryCardAndEmptyTotalsWithStartLocked()
    {
        Click("Menu/Play");

        foreach (GameObject card in Cards("Choice/Common"))
        {
            Card stats = card.GetComponent<CardCreate>().newCard;
            Assert.Equal(stats.Name, Text($"Choice/Common/{card.name}/Name"));
            Assert.Equal(stats.HP.ToString(), Text($"Choice/Common/{card.name}/HP"));
            Assert.Equal(stats.Luck.ToString(), Text($"Choice/Common/{card.name}/Luck"));
        }
        // Six, one for each entry in Scene's card table.
        Assert.Equal(6, Cards("Choice/Common").Count);
        Assert.Equal("HP: 0/25", Text("Choice/PlayerHP"));
        Assert.Equal("HP: 0/25", Text("Choice/EnemyHP"));
        Assert.False(Get<Button>("Choice/Start").interactable);
    }

    // Pick and hand back cards
    [Fact]
    public void PickedCardMovesTheEnemyAnswersAndAClickHandsItBack()
    {
        Choose(5, "Knight");

        Assert.NotNull(Scene.Find("Choice/User/Knight"));
        Assert.NotNull(Scene.Find("Choice/Enemy/Mage"));
        Assert.Equal("HP: 10/25", Text("Choice/PlayerHP"));
        // The enemy total shows the budget Choose set (5), not MaxHP.
        Assert.Equal("HP: 5/5", Text("Choice/EnemyHP"));
        Assert.True(Get<Button>("Choice/Start").interactable);

        Click("Choice/User/Knight");

        Assert.NotNull(Scene.Find("Choice/Common/Knight"));
        Assert.Equal("HP: 0/25", Text("Choice/PlayerHP"));
        Assert.False(Get<Button>("Choice/Start").interactable);
    }

    // Clear the boards
    [Fact]
    public void PlayAgainReturnsEveryPickedCard()
    {
        Choose(5, "Knight");
        Click("Menu/Play");

        Assert.Equal(6, Cards("Choice/Common").Count);
        Assert.Empty(Cards("Choice/User"));
        Assert.Empty(Cards("Choice/Enemy"));
        Assert.Equal("HP: 0/25", Text("Choice/PlayerHP"));
        // The budget of 5 survives Play; only the picked HP returns to 0.
        Assert.Equal("HP: 0/5", Text("Choice/EnemyHP"));
    }

    // Start the battle
    [Fact]
    public void StartPutsFullCopiesOnTheBattleTables()
    {
        Battle(6, 6, 5, "Knight");
        // The first battle leaves damage behind: Slash takes the Mage from 5 to 1, and the enemy's
        // Fireball takes the Knight from 10 to 5. Starting again must still show a single copy of
        // each card at full HP.
        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");

        Click("Choice/Start");

        Assert.Equal(new[] { "Knight(Clone)" }, Cards("Battle/User").Select(card => card.name));
        Assert.Equal(new[] { "Mage(Clone)" }, Cards("Battle/Enemy").Select(card => card.name));
        Assert.Equal("10", Text("Battle/User/Knight(Clone)/HP"));
        Assert.Equal("5", Text("Battle/Enemy/Mage(Clone)/HP"));
        Assert.Equal("HP: 10/25", Text("Battle/PlayerHP"));
        Assert.Equal("HP: 5/25", Text("Battle/EnemyHP"));
        Assert.Equal("", Text("Battle/Dice1"));
        Assert.Equal("", Text("Battle/DicePanel/Total"));
        Assert.False(Scene.Find("Battle/Attacks").activeSelf);
    }

    // Choose a card's attack
    [Fact]
    public void ClickingOwnCardOpensItsAttacks()
    {
        CardCreate knight = Get<CardCreate>("Choice/Common/Knight");
        // A new, shorter array on the Common card. The Start copy carries it, while the shared
        // CardAttack objects are left as they are.
        knight.attacks = knight.attacks.Take(2).ToArray();
        Battle(6, 1, 5, "Knight", "Archer");

        Click("Battle/User/Knight(Clone)");
        Click("Battle/User/Archer(Clone)");

        Assert.True(Scene.Find("Battle/Attacks").activeSelf);
        Assert.Equal("Arrow", Text("Battle/Attacks/Attack1/Name"));
        Assert.Equal("2 damage to every enemy.", Text("Battle/Attacks/Attack2/Description"));
        Assert.Equal("8", Text("Battle/Attacks/Attack3/Luck"));

        // A card with fewer attacks leaves no slot with the other card's attack.
        Click("Battle/User/Knight(Clone)");
        Assert.Equal("Rally", Text("Battle/Attacks/Attack2/Name"));
        Assert.False(Scene.Find("Battle/Attacks/Attack3").activeSelf);
    }

    // Single-target attack
    [Fact]
    public void SingleAttackRollsShowsTheResultAndAppliesToTheTarget()
    {
        Battle(6, 1, 5, "Knight");

        var lines = Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");

        // At gives -1 for a missing line. If order[0] is 0 or more and the list is ascending, no
        // later entry can be -1, so all six lines appeared in this order. Example: dice 6 + 6 plus
        // the Knight's luck bonus 1 gives 13 and a Success; the enemy's Fail follows.
        int[] order = { At(lines, "Battle/Dice1 6"), At(lines, "Battle/Dice2 6"), At(lines, "Battle/DicePanel/Bonus +1"),
            At(lines, "Battle/DicePanel/Total 13"), At(lines, "Battle/Result/Text Success"), At(lines, "Battle/Result/Text Fail") };
        Assert.True(order[0] >= 0 && order.SequenceEqual(order.OrderBy(i => i)), string.Join("\n", lines));
        Assert.Equal("1", Text("Battle/Enemy/Mage(Clone)/HP"));
        Assert.Equal("HP: 1/25", Text("Battle/EnemyHP"));
        Assert.Equal("5", Text("Choice/Enemy/Mage/HP"));
        Assert.False(Scene.Find("Battle/Result/Text").activeSelf);
    }

    // Single-target attack: choosing another card or attack drops the earlier attack's targets
    [Fact]
    public void OnlyTheLastChosenAttackTakesATarget()
    {
        Battle(6, 1, 5, "Knight", "Archer");

        // No target is given, so Slash stays chosen. The next clicks check that switching card or
        // attack drops it.
        Attack("Knight", 1);
        Click("Battle/User/Archer(Clone)");
        Click("Battle/Enemy/Mage(Clone)");
        Assert.Equal("5", Text("Battle/Enemy/Mage(Clone)/HP"));

        Click("Battle/Attacks/Attack1");
        Click("Battle/Attacks/Attack3");
        Click("Battle/Enemy/Mage(Clone)");
        Assert.Equal("5", Text("Battle/Enemy/Mage(Clone)/HP"));

        Click("Battle/Attacks/Attack1");
        Click("Battle/User/Knight(Clone)");
        // With an attack chosen, clicking one's own card opens that card's attacks instead of
        // applying anything, so the Knight's luck stays 1.
        Assert.Equal("1", Text("Battle/User/Knight(Clone)/Luck"));
        Assert.Equal("Slash", Text("Battle/Attacks/Attack1/Name"));
    }

    // Group attack
    [Fact]
    public void GroupAttackAppliesToEveryCardOfTheSide()
    {
        Battle(6, 1, 5, "Knight", "Archer");

        Attack("Knight", 2);

        Assert.Equal("2", Text("Battle/User/Knight(Clone)/Luck"));
        Assert.Equal("3", Text("Battle/User/Archer(Clone)/Luck"));
    }

    // Enemy turn
    [Fact]
    public void EnemyPlaysAfterEachAttackAndTheTurnComesBack()
    {
        Battle(6, 6, 5, "Knight");
        // Dice1 now gives 6, 6, 6, 1 in turn, while Dice2 always gives 6. The enemy hits with 6 +
        // 6 on the first round and rolls 1 + 6 on the second.
        SetRandom(Get<Dice>("Battle/Dice1"), 6, 6, 6, 1);

        Attack("Knight", 2);
        // The enemy's Fireball does 5 damage: the Knight goes from 10 to 5.
        Assert.Equal("5", Text("Battle/User/Knight(Clone)/HP"));
        Assert.Equal("HP: 5/25", Text("Battle/PlayerHP"));

        Attack("Knight", 2);
        Assert.Equal("5", Text("Battle/User/Knight(Clone)/HP"));
        Click("Battle/User/Knight(Clone)");
        Assert.True(Scene.Find("Battle/Attacks").activeSelf);
    }

    // Card death and end of game; Damage stops at 0 HP
    [Fact]
    public void LastEnemyCardDyingWins()
    {
        Battle(6, 1, 5, "Knight");

        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");

        // Two Slashes of 4 on 5 HP give 0, not -3.
        Assert.Equal("0", Text("Battle/Enemy/Mage(Clone)/HP"));
        Assert.False(Get<Button>("Battle/Enemy/Mage(Clone)").interactable);
        Assert.True(Scene.Find("EndGame").activeSelf);
        Assert.Equal("Win", Text("EndGame/Title"));
        Assert.Equal("The enemy's cards are beaten.", Text("EndGame/Description"));
    }

    // Card death and end of game; a dead card is disabled and no longer a target
    [Fact]
    public void DeadCardLeavesPlayAndLosingAllIsDefeat()
    {
        // The player rolls 1s, so every Slash fails, and the enemy's Fireball (5) hits the first
        // living card. The Rogue goes 6, 1, 0, then the Knight goes 10, 5, 0.
        Battle(1, 6, 5, "Rogue", "Knight");

        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Assert.Equal("0", Text("Battle/User/Rogue(Clone)/HP"));
        Assert.False(Get<Button>("Battle/User/Rogue(Clone)").interactable);

        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Assert.Equal("5", Text("Battle/User/Knight(Clone)/HP"));
        Assert.False(Scene.Find("EndGame").activeSelf);

        Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Assert.True(Scene.Find("EndGame").activeSelf);
        Assert.Equal("Defeat", Text("EndGame/Title"));
        Assert.Equal("Your cards are beaten.", Text("EndGame/Description"));
    }

    // Card info
    [Fact]
    public void InfoShowsTheCardAndABattleCopyShowsItsOwnStats()
    {
        CardCreate archer = Get<CardCreate>("Choice/Common/Archer");
        archer.attacks = archer.attacks.Take(2).ToArray();
        Battle(6, 6, 5, "Knight");
        // Rally raises the battle Knight's luck to 2, and the enemy's Fireball drops it to 5 HP.
        // The Knight left on the choice table stays at 10 and 1.
        Attack("Knight", 2);

        Click("Choice/User/Knight/Info");
        Assert.Equal("Knight", Get<Image>("CardInfo/Image").sprite.name);
        Assert.Equal("Knight", Text("CardInfo/Name"));
        Assert.Equal("A steady fighter.", Text("CardInfo/Description"));
        Assert.Equal("10", Text("CardInfo/HP"));
        Assert.Equal("1", Text("CardInfo/Luck"));
        Assert.Equal("Bandage", Text("CardInfo/Attack3/Name"));
        Assert.Equal("9", Text("CardInfo/Attack2/Luck"));

        Click("Battle/User/Knight(Clone)/Info");
        Assert.Equal("5", Text("CardInfo/HP"));
        Assert.Equal("2", Text("CardInfo/Luck"));

        // A card with fewer attacks leaves no row with the other card's attack.
        Click("Choice/Common/Archer/Info");
        Assert.Equal("Arrow", Text("CardInfo/Attack1/Name"));
        // Archer now has two attacks, so the third row must not keep the Knight's "Bandage".
        Assert.Equal("", Text("CardInfo/Attack3/Name"));
    }

    // Quit
    [Fact]
    public void ExitQuits()
    {
        bool quit = false;
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;

        Click("Menu/Exit");
        // Unsubscribed before the assert, so the static event does not keep this handler into
        // later tests.
        Application.quitting -= onQuit;

        Assert.True(quit);
    }

    [Fact]
    public void PicksStayWithinTheBudgets()
    {
        // Giant 15 plus Knight 10 reaches the player's 25, so the Archer's 7 HP cannot be added
        // and the Archer stays in Common.
        Choose(5, "Giant", "Knight", "Archer");
        Assert.NotNull(Scene.Find("Choice/Common/Archer"));
        Assert.Equal("HP: 25/25", Text("Choice/PlayerHP"));

        // A budget of 4 is below the Mage's 5 HP, so the enemy takes nothing and Start stays off.
        Choose(4, "Knight");
        Assert.Empty(Cards("Choice/Enemy"));
        Assert.False(Get<Button>("Choice/Start").interactable);
    }

    [Fact]
    public void EnemyStopsPickingOnceWithinTenOfThePlayer()
    {
        Choose(25, "Mage");

        Assert.Single(Cards("Choice/Enemy"));
    }

    [Fact]
    public void LuckStaysWithinFive()
    {
        Battle(6, 1, 5, "Archer", "Rogue");

        // The Archer starts at 2 luck, and two Focus of +2 would give 6, which the test expects to
        // be held at 5. The Mage starts at 0, and two Trip of -3 would give -6, expected at -5.
        Attack("Archer", 3, "Battle/User/Archer(Clone)");
        Attack("Archer", 3, "Battle/User/Archer(Clone)");
        Attack("Rogue", 2, "Battle/Enemy/Mage(Clone)");
        Attack("Rogue", 2, "Battle/Enemy/Mage(Clone)");

        Assert.Equal("5", Text("Battle/User/Archer(Clone)/Luck"));
        Assert.Equal("-5", Text("Battle/Enemy/Mage(Clone)/Luck"));
    }

    [Fact]
    public void HealthDoesNotLiftTheTotalAboveMaxHP()
    {
        Battle(6, 1, 5, "Giant", "Priest");

        // Giant 15 plus Priest 8 is 23. Prayer's +2 for each ally would make 27, but the total
        // must stay at 25.
        Attack("Priest", 3);
        Assert.Equal("HP: 25/25", Text("Battle/PlayerHP"));

        Attack("Priest", 2, "Battle/User/Priest(Clone)");
        Assert.Equal("HP: 25/25", Text("Battle/PlayerHP"));
    }

    [Fact]
    public void FailedRollChangesNothing()
    {
        // Faces of 1 make both sides' rolls fail, so no HP or luck changes.
        Battle(1, 1, 5, "Knight");

        var lines = Attack("Knight", 1, "Battle/Enemy/Mage(Clone)");
        Attack("Knight", 2);

        Assert.True(At(lines, "Battle/Result/Text Fail") >= 0);
        Assert.Equal("5", Text("Battle/Enemy/Mage(Clone)/HP"));
        Assert.Equal("1", Text("Battle/User/Knight(Clone)/Luck"));
        Assert.Equal("10", Text("Battle/User/Knight(Clone)/HP"));
    }

    [Fact]
    public void ButtonThatIsOffOrInactiveDoesNothing()
    {
        Click("Menu/Play");
        // With no cards picked, Start is off, so the battle total keeps its empty text.
        Click("Choice/Start");
        Assert.Equal("", Text("Battle/PlayerHP"));

        Battle(6, 1, 5, "Knight");
        Attack("Knight", 2);
        Click("Battle/Attacks/Attack1");
        Click("Battle/Enemy/Mage(Clone)");
        Assert.Equal("5", Text("Battle/Enemy/Mage(Clone)/HP"));
    }

    private static List<string> Click(string path)
    {
        return Scene.Click(path);
    }

    private static T Get<T>(string path)
    {
        return Scene.Find(path).GetComponent<T>();
    }

    private static string Text(string path)
    {
        return Get<TextMeshProUGUI>(path).text;
    }

    private static List<GameObject> Cards(string table)
    {
        Transform transform = Scene.Find(table).transform;
        return Enumerable.Range(0, transform.childCount).Select(i => transform.GetChild(i).gameObject).ToList();
    }

    private static int At(List<string> lines, string line)
    {
        // EndsWith is used because Click puts the time before each line.
        return lines.FindIndex(shown => shown.EndsWith(" " + line));
    }

    /// <summary>
    /// Picks the cards in turn; the enemy's budget decides what it can take in answer.
    /// </summary>
    private static void Choose(byte enemyBudget, params string[] cards)
    {
        // Set before Play, so the enemy's choice starts under this budget.
        Get<MajorHP>("Choice/EnemyHP").maxHP = enemyBudget;
        Click("Menu/Play");

        foreach (string card in cards)
        {
            Click("Choice/Common/" + card);
        }
    }

    /// <summary>
    /// Starts a battle in which each die shows playerFace on the player's rolls and enemyFace on the
    /// enemy's, and the enemy always plays its first card's first attack on the first target.
    /// </summary>
    private static void Battle(int playerFace, int enemyFace, byte enemyBudget, params string[] cards)
    {
        Choose(enemyBudget, cards);
        Click("Choice/Start");
        // With a single 0, every Next returns its lower bound, so the enemy's choices all fall on
        // the first option, as the summary says.
        SetRandom(Get<GameBattle>("Battle"), 0);
        // The two faces alternate, one draw for the player's roll and then one for the enemy's.
        SetRandom(Get<Dice>("Battle/Dice1"), playerFace, enemyFace);
        SetRandom(Get<Dice>("Battle/Dice2"), playerFace, enemyFace);
    }

    private static List<string> Attack(string card, int attack, string target = null)
    {
        Click($"Battle/User/{card}(Clone)");
        var lines = Click("Battle/Attacks/Attack" + attack);
        return target == null ? lines : Click(target);
    }

    private static void SetRandom(object script, params int[] values)
    {
        // The object's type must declare a non-public instance field named randomize that can hold
        // a System.Random. Otherwise GetField gives null and the call throws.
        script.GetType().GetField("randomize", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, new Loaded(values));
    }

    /// <summary>
    /// Gives its values in turn, each kept within the bounds asked for.
    /// </summary>
    private class Loaded : System.Random
    {
        private readonly int[] values;
        private int next;

        public Loaded(int[] values)
        {
            this.values = values;
        }

        public override int Next(int minValue, int maxValue)
        {
            // The maximum is exclusive, so the bound is maxValue - 1. Example: a value of 6 with
            // Next(1, 7) gives 6, and a value of 0 with Next(0, 3) gives 0. If maxValue is not
            // above minValue, the bounds cross and Math.Clamp throws. The index wraps, so the
            // values repeat in a cycle.
            return Math.Clamp(values[next++ % values.Length], minValue, maxValue - 1);
        }

        public override int Next(int maxValue)
        {
            return Next(0, maxValue);
        }
    }
}
