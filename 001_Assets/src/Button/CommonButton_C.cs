/*
 * A CommonButton that spaces out its label before display when the text is not made purely of
 * ASCII letters and digits.
 */
using System.Text.RegularExpressions;

public class CommonButton_C : CommonButton
{
    /// <summary>
    /// Matches a non-empty string made only of A-Z, a-z and 0-9.
    /// </summary>
    private const string MatchCapitalSmallLetterAndNumber = @"^[A-Za-z0-9]+$";

    public override void SetText(string contentText)
    {
        base.SetText(ChineseCharsAddSpace(contentText));
    }

    private static bool IsCharactersContainEnglishAndNumber(string text)
    {
        var regularMatchContainEnglish = new Regex(MatchCapitalSmallLetterAndNumber);
        return regularMatchContainEnglish.IsMatch(text);
    }

    private string ChineseCharsAddSpace(string text)
    {
        var result = new System.Text.StringBuilder();
        if(!IsCharactersContainEnglishAndNumber(text))
        {
            var chars = text.ToCharArray();
            foreach (var obj in chars)
            {
                result.Append(obj);
                // Only a two-character text is widened: each character gets three spaces after it,
                // so "X!" becomes "X   !   ". Other lengths, including the empty string, are
                // copied unchanged.
                if (chars.Length == 2)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        result.Append(" ");
                    }
                }
            }
        }
        else
        {
            result.Append(text);
        }
        
        return result.ToString();
    }
}
