// Stand-in for RedBlueGames' TextTyper (RedBlueGames.Tools.TextTyper): types a text into the Text on its object, one
// character per print delay over frames (rich-text tags appear whole), or all at once on Skip().
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RedBlueGames.Tools.TextTyper
{
    public class TextTyper : MonoBehaviour
    {
        const float PrintDelaySetting = 0.02f;

        string _full;
        Coroutine _typing;

        public bool IsTyping => _typing != null;
        Text Label => GetComponent<Text>();

        public void TypeText(string text, float printDelay = -1)
        {
            CleanupCoroutine();
            _full = text ?? string.Empty;
            Label.text = string.Empty;
            _typing = StartCoroutine(Type(printDelay > 0 ? printDelay : PrintDelaySetting));
        }

        public bool IsSkippable() => IsTyping;

        public void Skip()
        {
            if (!IsTyping) return;
            CleanupCoroutine();
            Label.text = _full;
        }

        void CleanupCoroutine()
        {
            if (_typing != null) StopCoroutine(_typing);
            _typing = null;
        }

        IEnumerator Type(float delay)
        {
            for (int i = 0; i < _full.Length; i++)
            {
                if (_full[i] == '<' && _full.IndexOf('>', i) > i) i = _full.IndexOf('>', i);
                Label.text = _full.Substring(0, i + 1);
                yield return new WaitForSeconds(delay);
            }
            _typing = null;
        }
    }
}
