using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 並提供... for 過長的Text
/// </summary>
public class TextSpread : Text
{
    /// <summary>
    /// the number of text particles shown when the content is overflowed
    /// </summary>
    public int shownCharacterCount = 10;    // can be set in the inspector, showing N characters of the specified string.

    /// <summary>
    /// Only the built mesh is shortened. m_Text is swapped just for the base call and then
    /// restored, so the text property still returns the full string.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        string originalText = m_Text;
        m_Text = GetOutputText(originalText);

        base.OnPopulateMesh(toFill);

        m_Text = originalText;              // 重新指回原本的值
    }

    /// <summary>
    /// 將傳進來的文字加上...呈現
    /// </summary>
    /// <param name="originalText"></param>
    /// <returns></returns>
    private string GetOutputText(string originalText)
    {
        if (originalText.Length <= shownCharacterCount) {
            return originalText;   
        }

        // With shownCharacterCount at 10, a 15-character string renders as its first 10 characters
        // plus "...", 13 in all.
        return originalText.Substring(0, shownCharacterCount) + "...";
    }
}
