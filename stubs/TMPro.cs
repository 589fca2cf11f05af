// Stand-in for TextMeshPro: text components and the input field keep the text the code sets.
using UnityEngine;

namespace TMPro {
    public class TMP_Text : Behaviour {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }
}
