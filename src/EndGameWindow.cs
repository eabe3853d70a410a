/*
 * Sets the end-of-game window's title and body to the defeat or win text. GameBattle activates the
 * window before it calls Lose or Win.
 */
using TMPro;
using UnityEngine;

public class EndGameWindow : MonoBehaviour
{
    [Header("TextOnWindow")]
    [TextArea(10, 10)][SerializeField]private string LoseText;
    [TextArea(10, 10)][SerializeField]private string WinText;

    [Header("LinksOnText")]
    [SerializeField]private TextMeshProUGUI title;
    [SerializeField]private TextMeshProUGUI description;

    public void Lose()
    {
        title.text = "Defeat";
        description.text = LoseText;
    }
    public void Win()
    {
        title.text = "Win";
        description.text = WinText;
    }
}
