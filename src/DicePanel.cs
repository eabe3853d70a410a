/*
 * Shows the running dice total and the card-luck bonus that GameBattle adds to it, with a separate
 * call to clear each.
 */
using TMPro;
using UnityEngine;

public class DicePanel : MonoBehaviour
{
    [SerializeField]private TextMeshProUGUI dicePanelMajorText;
    [SerializeField]private TextMeshProUGUI dicePanelBonusText;

    public void PrintMajorText(short score)
    {
        dicePanelMajorText.text = score.ToString();
    }

    /// <summary>
    /// A positive bonus gets an explicit plus sign and turns green, a negative one keeps its minus
    /// sign and turns red, and zero shows as 0 in black. For example, 3 prints +3 and -2 prints -2.
    /// </summary>
    public void PrintBonusText(short luck)
    {
        if (luck > 0)
        {
            this.dicePanelBonusText.text = "+" + luck.ToString();
            dicePanelBonusText.color = Color.green;
        } 
        else if (luck < 0)
        {
            this.dicePanelBonusText.text = luck.ToString();
            dicePanelBonusText.color = Color.red;
        }
        else
        {
            this.dicePanelBonusText.text = luck.ToString();
            dicePanelBonusText.color = Color.black;
        }
    }

    public void ClearBonusText()
    {
        this.dicePanelBonusText.text = "";
    }

    public void ClearMajorText()
    {
        this.dicePanelMajorText.text = "";
    }
}
