// Stand-in for the Unity engine's TextMeshPro: a text holds its string and colour and draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.black;
    }
}
