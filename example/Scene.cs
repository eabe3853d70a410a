/*
 * Builds the game's object tree in code and drives it from text. Build creates five root objects
 * (Menu, Choice, Battle, EndGame, CardInfo), adds the game's components, fills their private
 * fields by name through reflection and wires buttons as persistent listeners. Find resolves a
 * slash-separated path from Roots. Show flattens each active object that has a text, picture or
 * button into a "path parts" line. Click presses a button, then steps the simulated clock until no
 * coroutine waits, reporting the lines that changed at each time. Build must run before the
 * others, because Roots is null until then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Does the part of Unity's scene: makes the objects, fills their serialized fields and wires the
/// buttons. Show and Click stand for the screen and the event system.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Copied into each HP total's maxHP by Total, which is why the totals read "HP: x/25". The
    /// tests lower only the enemy's choice total to set its budget.
    /// </summary>
    private const byte MaxHP = 25;
    /// <summary>
    /// The number of attack rows in the info window and of attack buttons in the battle panel.
    /// Every card below lists exactly this many attacks, but the tests cut some cards to two to
    /// check that the spare row empties.
    /// </summary>
    private const int AttackCount = 3;

    /// <summary>
    /// One entry per card, turned into a card object under Choice/Common in this order by Card. hp
    /// and luck are byte and sbyte so that Set can store them straight into fields of those types.
    /// The tests read a CardAttack's last number back as that attack's Luck text, e.g. Focus gives
    /// "8". The CardAttack objects are created once for the class, so every Build hands the same
    /// instances to its cards.
    /// </summary>
    private static readonly (string name, string description, byte hp, sbyte luck, CardAttack[] attacks)[] Cards =
    {
        ("Knight", "A steady fighter.", 10, 1, new[]
        {
            new CardAttack("Slash", "4 damage to one enemy.", Target.Enemy, Action.Damage, 4, 8),
            new CardAttack("Rally", "Every ally gains 1 luck.", Target.AllAllies, Action.Luck, 1, 9),
            new CardAttack("Bandage", "Heals one ally by 3.", Target.Ally, Action.Health, 3, 8),
        }),
        ("Archer", "Strikes from afar.", 7, 2, new[]
        {
            new CardAttack("Arrow", "3 damage to one enemy.", Target.Enemy, Action.Damage, 3, 8),
            new CardAttack("Volley", "2 damage to every enemy.", Target.AllEnemies, Action.Damage, 2, 10),
            new CardAttack("Focus", "One ally gains 2 luck.", Target.Ally, Action.Luck, 2, 8),
        }),
        ("Mage", "Frail, but fierce.", 5, 0, new[]
        {
            new CardAttack("Fireball", "5 damage to one enemy.", Target.Enemy, Action.Damage, 5, 9),
            new CardAttack("Curse", "Every enemy loses 2 luck.", Target.AllEnemies, Action.Luck, -2, 9),
            new CardAttack("Storm", "3 damage to every enemy.", Target.AllEnemies, Action.Damage, 3, 11),
        }),
        ("Priest", "Keeps the others standing.", 8, 1, new[]
        {
            new CardAttack("Smite", "2 damage to one enemy.", Target.Enemy, Action.Damage, 2, 8),
            new CardAttack("Heal", "Heals one ally by 4.", Target.Ally, Action.Health, 4, 8),
            new CardAttack("Prayer", "Heals every ally by 2.", Target.AllAllies, Action.Health, 2, 10),
        }),
        ("Rogue", "Quick and dirty.", 6, 2, new[]
        {
            new CardAttack("Stab", "4 damage to one enemy.", Target.Enemy, Action.Damage, 4, 8),
            new CardAttack("Trip", "One enemy loses 3 luck.", Target.Enemy, Action.Luck, -3, 8),
            new CardAttack("Poison", "1 damage to every enemy.", Target.AllEnemies, Action.Damage, 1, 8),
        }),
        ("Giant", "Slow and strong.", 15, -1, new[]
        {
            new CardAttack("Smash", "6 damage to one enemy.", Target.Enemy, Action.Damage, 6, 10),
            new CardAttack("Roar", "Every enemy loses 1 luck.", Target.AllEnemies, Action.Luck, -1, 9),
            new CardAttack("Stomp", "2 damage to every enemy.", Target.AllEnemies, Action.Damage, 2, 11),
        }),
    };

    /// <summary>
    /// The top-level objects in creation order. Show lists them in this order, and the first
    /// segment of a Find path must name one of them.
    /// </summary>
    public static List<GameObject> Roots { get; private set; }

    /// <summary>
    /// The order of steps matters. CardInfo's window is built before the cards, because each card
    /// needs it. GameBattle is built before ChoiceCardCreate, which takes it as a field. The menu
    /// comes last, because its buttons call ChoiceCardCreate's methods.
    /// </summary>
    public static void Build()
    {
        // A new list on each call, so objects from an earlier Build no longer show up in Find or
        // Show.
        Roots = new List<GameObject>();
        GameObject menu = Add("Menu", null);
        GameObject choice = Add("Choice", null);
        GameObject battle = Add("Battle", null);
        GameObject endGame = Add("EndGame", null);
        GameObject cardInfo = Add("CardInfo", null);

        CardInfoWindow infoWindow = cardInfo.AddComponent<CardInfoWindow>();
        Set(infoWindow, "cardImage", Add("Image", cardInfo).AddComponent<Image>());
        Set(infoWindow, "cardName", Text(cardInfo, "Name"));
        Set(infoWindow, "cardDescription", Text(cardInfo, "Description"));
        Set(infoWindow, "cardHP", Text(cardInfo, "HP"));
        Set(infoWindow, "cardLuck", Text(cardInfo, "Luck"));
        // Three children, Attack1 to Attack3. Each gets a Name, Description and Luck text, and the
        // three arrays below keep that row order.
        var infoAttacks = Enumerable.Range(1, AttackCount).Select(i => Add("Attack" + i, cardInfo)).ToArray();
        Set(infoWindow, "nameAttack", infoAttacks.Select(a => Text(a, "Name")).ToArray());
        Set(infoWindow, "descriptionAttack", infoAttacks.Select(a => Text(a, "Description")).ToArray());
        Set(infoWindow, "luckAttack", infoAttacks.Select(a => Text(a, "Luck")).ToArray());

        EndGameWindow endGameWindow = endGame.AddComponent<EndGameWindow>();
        Set(endGameWindow, "LoseText", "Your cards are beaten.");
        Set(endGameWindow, "WinText", "The enemy's cards are beaten.");
        Set(endGameWindow, "title", Text(endGame, "Title"));
        Set(endGameWindow, "description", Text(endGame, "Description"));
        ButtonOn(Add("Close", endGame), () => endGame.SetActive(false));
        endGame.SetActive(false);

        GameBattle gameBattle = battle.AddComponent<GameBattle>();
        Set(gameBattle, "userTable", Add("User", battle).transform);
        Set(gameBattle, "enemyTable", Add("Enemy", battle).transform);
        Set(gameBattle, "majorUserHP", Total(battle, "PlayerHP"));
        Set(gameBattle, "majorEnemyHP", Total(battle, "EnemyHP"));
        GameObject menuAttacks = Add("Attacks", battle);
        AttacksPrint attacksPrint = menuAttacks.AddComponent<AttacksPrint>();
        var attackButtons = Enumerable.Range(1, AttackCount).Select(i => Add("Attack" + i, menuAttacks)).ToList();
        // ButtonOn with no calls gives a Button with no persistent listener. The CardCreateAttack
        // sits on the same object as its button.
        var attacks = attackButtons.Select(a => ButtonOn(a).gameObject.AddComponent<CardCreateAttack>()).ToArray();
        foreach (var attack in attacks)
        {
            // Every attack button's turns field points at the same GameBattle.
            Set(attack, "turns", gameBattle);
        }
        Set(attacksPrint, "attacks", attacks);
        Set(attacksPrint, "nameAttack", attackButtons.Select(a => Text(a, "Name")).ToArray());
        Set(attacksPrint, "descriptionAttack", attackButtons.Select(a => Text(a, "Description")).ToArray());
        Set(attacksPrint, "luckAttack", attackButtons.Select(a => Text(a, "Luck")).ToArray());
        // The panel starts inactive. Show skips it, and its buttons refuse clicks until it is
        // activated.
        menuAttacks.SetActive(false);
        Set(gameBattle, "attacks", attackButtons);
        Set(gameBattle, "attacksInfo", attacksPrint);
        Set(gameBattle, "menuAttacks", menuAttacks);
        var dices = new List<Dice>();
        foreach (string name in new[] { "Dice1", "Dice2" })
        {
            GameObject die = Add(name, battle);
            // The text sits on the die object itself, so Show prints it as "Battle/Dice1 6".
            dices.Add(Set(die.AddComponent<Dice>(), "textDice", Text(die)));
        }
        Set(gameBattle, "dices", dices);
        GameObject dicePanel = Add("DicePanel", battle);
        DicePanel panel = dicePanel.AddComponent<DicePanel>();
        Set(panel, "dicePanelMajorText", Text(dicePanel, "Total"));
        Set(panel, "dicePanelBonusText", Text(dicePanel, "Bonus"));
        Set(gameBattle, "dicePanel", panel);
        GameObject result = Add("Result", battle);
        TextMeshProUGUI resultText = Text(result, "Text");
        resultText.gameObject.SetActive(false);
        // Set returns its component, so the two fields can be filled in one chain. The byte casts
        // are needed because FieldInfo.SetValue does not narrow a boxed int into a byte field; it
        // throws instead.
        Set(gameBattle, "diceWindow", Set(Set(result.AddComponent<ResultDicesWindow>(), "textResult", resultText), "delay", (byte)2));
        Set(gameBattle, "endGameWindow", endGameWindow);
        Set(gameBattle, "diceDelay", (byte)1);

        ChoiceCardCreate choiceCards = choice.AddComponent<ChoiceCardCreate>();
        GameObject common = Add("Common", choice);
        Set(choiceCards, "commonTableCards", common.transform);
        Set(choiceCards, "userTableCards", Add("User", choice).transform);
        Set(choiceCards, "enemyTableCards", Add("Enemy", choice).transform);
        Set(choiceCards, "PlayerMajorHP", Total(choice, "PlayerHP"));
        Set(choiceCards, "EnemyMajorHP", Total(choice, "EnemyHP"));
        Set(choiceCards, "gameBattle", gameBattle);
        Set(choiceCards, "gameButton", ButtonOn(Add("Start", choice), choiceCards.StartGame));
        Set(choiceCards, "cards", Cards.Select(card => Card(common, card.name, card.description, card.hp, card.luck, card.attacks, infoWindow)).ToList());

        // Persistent listeners run in the order added, so ClearBoards always runs before
        // StartChoice.
        ButtonOn(Add("Play", menu), choiceCards.ClearBoards, choiceCards.StartChoice);
        GameObject exit = Add("Exit", menu);
        // The tests show that this click raises Application.quitting, which ends the host's input
        // loop.
        ButtonOn(exit, exit.AddComponent<ExitGame>().QuitGame);
    }

    /// <summary>
    /// Matches the first segment against the roots. Each later segment is matched against the first
    /// child with that name, so a duplicate name hides the later object. Any miss gives null.
    /// Example: "Battle/Attacks/Attack1" takes root Battle, child Attacks, then child Attack1.
    /// Inactive objects are still found.
    /// </summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        Transform found = Roots.FirstOrDefault(root => root.name == names[0])?.transform;

        foreach (string name in names.Skip(1))
        {
            found = found == null ? null : Enumerable.Range(0, found.childCount).Select(found.GetChild).FirstOrDefault(child => child.gameObject.name == name);
        }

        return found?.gameObject;
    }

    /// <summary>
    /// One line for each active object that has a text, a picture or a button.
    /// </summary>
    public static List<string> Show()
    {
        // Roots are walked in order and each is walked depth first, so lines come out in a fixed
        // order that Click can compare.
        var lines = new List<string>();

        foreach (GameObject root in Roots)
        {
            Show(root, root.name, lines);
        }

        return lines;
    }

    /// <summary>
    /// Clicks the button at path as the event system would, then runs the coroutines that it
    /// started on the simulated clock, and tells what changed on the screen after each step.
    /// </summary>
    public static List<string> Click(string path)
    {
        // A path that does not resolve, or an object without a Button, both end in the "no button"
        // line.
        Button button = Find(path)?.GetComponent<Button>();

        if (button == null)
        {
            return new List<string> { "no button at " + path };
        }

        // The snapshot is taken before the click, because the listeners, and each coroutine's
        // first stretch, run inside button.Click itself.
        var before = Show();
        if (!button.Click())
        {
            return new List<string> { path + ": nothing happens, the button is off or inactive" };
        }

        var output = new List<string>();
        // The first pass reports what the click changed at the current time. Each Time.Step then
        // resumes the coroutines due next and the next pass reports their changes. The loop ends
        // only when no coroutine waits, so one that keeps yielding keeps it going.
        do
        {
            var after = Show();
            var paths = after.Select(PathOf).ToHashSet();
            // A new or changed line is any line of after that is missing from before; a changed
            // text prints its new line. A path present before but missing after is reported as
            // gone. Except works as a set, so repeated identical lines collapse. Example: Dice1
            // going from "" to "6" prints "Battle/Dice1 6".
            output.AddRange(after.Except(before).Concat(before.Where(line => !paths.Contains(PathOf(line))).Select(line => PathOf(line) + " (gone)"))
                .Select(line => Time.time + "s " + line));
            before = after;
        }
        while (Time.Step());

        return output;
    }

    private static void Show(GameObject gameObject, string path, List<string> lines)
    {
        // activeSelf is checked first, so an inactive object hides its whole subtree.
        if (!gameObject.activeSelf)
        {
            return;
        }

        var parts = new List<string>();
        if (gameObject.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text)
        {
            parts.Add(text.text);
        }
        if (gameObject.GetComponent<Image>() is Image image)
        {
            parts.Add(image.sprite?.name ?? "(no picture)");
        }
        if (gameObject.GetComponent<Button>() is Button button)
        {
            parts.Add(button.interactable ? "[button]" : "[button, off]");
        }
        // An object with none of the three parts prints no line, but its children are still
        // visited. Example: a card prints "Choice/Common/Knight Knight [button]" and its name text
        // prints "Choice/Common/Knight/Name Knight".
        if (parts.Count > 0)
        {
            lines.Add(path + " " + string.Join(" ", parts));
        }

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;
            Show(child, path + "/" + child.name, lines);
        }
    }

    private static string PathOf(string line)
    {
        // The path ends at the first space, so no object name may contain one. An empty text still
        // leaves its trailing space, so every line Show builds has one.
        return line.Substring(0, line.IndexOf(' '));
    }

    private static GameObject Card(GameObject table, string name, string description, byte hp, sbyte luck, CardAttack[] attacks, CardInfoWindow infoWindow)
    {
        GameObject card = Add(name, table);
        Image image = card.AddComponent<Image>();
        // The sprite is named after the card so that Show prints the card's name for the picture.
        image.sprite = new Sprite { name = name };
        // This button gets no persistent listener here.
        card.AddComponent<Button>();
        CardCreate create = card.AddComponent<CardCreate>();
        Set(create, "Name", name);
        Set(create, "Description", description);
        Set(create, "HP", hp);
        Set(create, "Luck", luck);
        // imageCard and attacks are assigned directly rather than through Set. The attacks array
        // is the shared one from Cards.
        create.imageCard = image;
        create.attacks = attacks;
        StatsPrint stats = card.AddComponent<StatsPrint>();
        Set(stats, "Name", Text(card, "Name"));
        Set(stats, "HP", Text(card, "HP"));
        Set(stats, "Luck", Text(card, "Luck"));
        Set(stats, "cardInfoWindow", infoWindow);
        ButtonOn(Add("Info", card), stats.FullInfoButton);
        return card;
    }

    private static MajorHP Total(GameObject parent, string name)
    {
        GameObject total = Add(name, parent);
        // The text sits on the total's own object, so Show prints "Choice/PlayerHP HP: 0/25".
        MajorHP majorHP = Set(total.AddComponent<MajorHP>(), "majorTextHP", Text(total));
        majorHP.maxHP = MaxHP;
        return majorHP;
    }

    /// <summary>
    /// A null parent makes a new root.
    /// </summary>
    private static GameObject Add(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);

        if (parent == null)
        {
            Roots.Add(gameObject);
        }
        else
        {
            gameObject.transform.SetParent(parent.transform, false);
        }

        return gameObject;
    }

    /// <summary>
    /// A text on the object itself, or on a new child when a name is given.
    /// </summary>
    private static TextMeshProUGUI Text(GameObject parent, string name = null)
    {
        return (name == null ? parent : Add(name, parent)).AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Invoke runs persistent listeners before those added with AddListener, in the order given.
    /// The stub's Instantiate can only copy the persistent list, since the run-time list is neither
    /// public nor [SerializeField].
    /// </summary>
    private static Button ButtonOn(GameObject gameObject, params UnityAction[] calls)
    {
        Button button = gameObject.AddComponent<Button>();

        foreach (UnityAction call in calls)
        {
            button.onClick.AddPersistentListener(call);
        }

        return button;
    }

    /// <summary>
    /// Fills a serialized field by its name, as the scene loader does.
    /// </summary>
    private static T Set<T>(T component, string field, object value) where T : Component
    {
        // GetField looks only at the given names on the runtime type. A name it does not find
        // gives null, and the SetValue call then throws. The value must fit the field's type.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }
}
