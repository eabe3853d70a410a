/*
 * Rolls one six-sided die on request, shows the face in its text field and returns it; ClearRandom
 * blanks the text.
 */
using System;
using TMPro;
using UnityEngine;

public class Dice : MonoBehaviour
{
    [SerializeField]private TextMeshProUGUI textDice;

    private System.Random randomize;
    private byte randomNumber;

    public byte DropDice()
    {
        if (randomize == null)
        {
            randomize = new System.Random();
        }

        // The upper bound of Next is exclusive, so results range from 1 to 6.
        randomNumber =  (byte)randomize.Next(1, 7);
        textDice.text = randomNumber.ToString();

        return randomNumber;
    }

    public void ClearRandom()
    {
        textDice.text = "";
    }
}
