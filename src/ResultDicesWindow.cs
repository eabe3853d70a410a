using System.Collections;
using TMPro;
using UnityEngine;

public class ResultDicesWindow : MonoBehaviour
{
    [SerializeField]private TextMeshProUGUI textResult;
    [SerializeField]private byte delay;

    public void PrintResult(bool result)
    {
        this.textResult.gameObject.SetActive(true);

        if (result)
        {
            textResult.text = "Success";
            textResult.color = Color.green;
        }
        else
        {
            textResult.text = "Fail";
            textResult.color = Color.red;
        }

        // An earlier hide timer is stopped, so that it does not hide the newer result early.
        StopAllCoroutines();
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(delay);
        textResult.gameObject.SetActive(false);
    }
}
