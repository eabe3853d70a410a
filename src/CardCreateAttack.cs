/*
 * Binds an attack slot's button to the battle. Once attack is assigned, ChangeAttack sends a click
 * to single-target aiming for Enemy or Ally attacks, and to group aiming for AllEnemies or
 * AllAllies attacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardCreateAttack : MonoBehaviour
{
    [SerializeField]private GameBattle turns;

    public CardAttack attack;
    private Button attackButton;

    public void ChangeAttack()
    {
        if (attackButton == null)
        {
            attackButton = GetComponent<Button>();
        }

        // Old listeners are removed first, so a click does not also fire the attack this slot held
        // before.
        attackButton.onClick.RemoveAllListeners();

        if (attack.Target == Target.Enemy || attack.Target == Target.Ally)
        {
            attackButton.onClick.AddListener(() =>
            {
                turns.SingleAim(attack);
            });
        }
        else if (attack.Target == Target.AllAllies || attack.Target == Target.AllEnemies)
        {
            attackButton.onClick.AddListener(() =>
            {
                turns.MultiAim(attack);
            });
        }
    }
}
