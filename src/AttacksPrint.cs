/*
 * Copies the name, description and luck threshold of each visible attack slot's attack into the
 * text fields at the same index, so the three text arrays run parallel to the slot array.
 */
using TMPro;
using UnityEngine;

public class AttacksPrint : MonoBehaviour
{
    [SerializeField]private CardCreateAttack[] attacks;

    [SerializeField] private TextMeshProUGUI[] nameAttack;
    [SerializeField] private TextMeshProUGUI[] descriptionAttack;
    [SerializeField] private TextMeshProUGUI[] luckAttack;

    /// <summary>
    /// Expects each text array to hold at least as many entries as attacks has slots. Slot i writes
    /// only to entry i of each array.
    /// </summary>
    public void RefreshAttackInfo()
    {
        for (int i = 0; i < attacks.Length; i++)
        {
            // Hidden slots, beyond the selected card's attacks, are left as they are.
            if (!attacks[i].gameObject.activeSelf)
            {
                continue;
            }

            nameAttack[i].text = attacks[i].attack.AttackName;
            descriptionAttack[i].text = attacks[i].attack.AttackDescription;
            luckAttack[i].text = attacks[i].attack.AttackLuck.ToString();
        }
    }
}
