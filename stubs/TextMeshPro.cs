// Stand-in for TextMesh Pro's UI text: a component that holds its text. Nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }
}
