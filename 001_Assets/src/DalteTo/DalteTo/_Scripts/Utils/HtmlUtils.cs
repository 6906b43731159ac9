/*
 * Regex helpers for HTML text: strip all tags except an allowed set, list simple tags with their
 * attributes and content, and unwrap table markup down to its cell text. Table unwrapping works on
 * a static string that RemoveHtmlTable fills and the Remove* helpers rewrite in turn, so calls
 * must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Match = System.Text.RegularExpressions.Match;

public static class HtmlUtils
{
    /// <summary>
    ///     Tag Patterns
    /// </summary>
    private const string PatternTableTag = "<\\s*table.*?>(?<tagtext>.*?)<\\s*/table\\s*>";
    /// <summary>
    /// Each pattern captures the element's inner text as tagtext, and '.' does not match newlines.
    /// </summary>
    private const string PatternThTag = "<\\s*th.*?>(?<tagtext>.*?)<\\s*/th\\s*>";
    private const string PatternTrTag = "<\\s*tr.*?>(?<tagtext>.*?)<\\s*/tr\\s*>";
    private const string PatternTdTag = "<\\s*td.*?>(?<tagtext>.*?)<\\s*/td\\s*>";
    private const string PatternTheadTag = "<\\s*thead.*?>(?<tagtext>.*?)<\\s*/thead\\s*>";
    private const string PatternTbodyTag = "<\\s*tbody.*?>(?<tagtext>.*?)<\\s*/tbody\\s*>";
    private const string PatternTfootTag = "<\\s*tfoot.*?>(?<tagtext>.*?)<\\s*/tfoot\\s*>";

    /// <summary>
    ///     匹配HTML標籤的正規表達式
    /// </summary>
    private const string PatternHtmlTag = "(?:<)(?<Tag>[^\\s/>]+)(?![/>])((?:\\s+)(?<Key>[^=\\s/>]+)(?:=)(?([\\x22\\x27])(?:[\\x22\\x27])(?<Value>[^\\x22\\x27]+)(?:[\\x22\\x27])|(?<Value>[^\\s/>]*)))+(?:\\s*/?>)(?:(?<Content>[^></]*)(?:</)(?<Tag>[^\\s/>]+)(?:>))?";
    private static string _htmlText;

    /// <summary>
    /// Reference:<see href="https://www.howtogeek.com/161137/htmlcheat-sheet-which-html-tags-can-you-still-use/">HTML tags</see>
    /// </summary>
    public static string SanitizeHtml(string html, params string[] allowedTags)
    {
        // &nbsp; is deleted outright rather than turned into a space.
        html = html.Replace("&nbsp;", "");
        // Allowed names go into the pattern unescaped and are matched case-sensitively. The
        // trailing lookahead stops "b" from also sparing "br".
        string allow = allowedTags.Length > 0 ? "(" + string.Join("|", allowedTags) + ")(?![a-zA-Z0-9])" : " ";
        // When the name after < or </ is an allowed one, the conditional demands the literal
        // notag, so the match fails and the tag stays; any other tag, with its attributes, is
        // removed. ("<b>hi</b><br/>", "b") gives "<b>hi</b>".
        string tags = @"</?(?(?=" + allow + @")notag|[a-zA-Z0-9]+)(?:\s[a-zA-Z0-9\-]+=?(?:([""',]?).*?\1?)?)*\s*/?>";
        return Regex.Replace(html, tags, "");
    }

    /// <summary>
    /// Matches only tags that have at least one key=value attribute, quoted or bare, plus optional
    /// plain content and a closing tag. If the content holds &lt;, &gt; or /, only the opening tag
    /// is matched.
    /// </summary>
    public static MatchCollection ExtractShallowHtmlTagMatchCollection(string str)
    {
        const string regexPattern = PatternHtmlTag;
        var matchCollection = Regex.Matches(str, regexPattern);
        return matchCollection;
    }

    /// <summary>
    /// Key and Value captures are paired by position. Tag holds the last captured name, which is
    /// the closing one when present, and Content is empty when there is no closing part. A repeated
    /// attribute key makes ToDictionary throw.
    /// </summary>
    public static IEnumerable<HtmlTagNode> ExtractShallowHtmlTagNodes(string str)
    {
        const string regexPattern = PatternHtmlTag;
        var matchCollection = Regex.Matches(str, regexPattern).Cast<Match>();
        return matchCollection.Select(match => new HtmlTagNode
            {
                Tag = match.Groups["Tag"].Value,
                Content = match.Groups["Content"].Value,
                Attributes =
                    match.Groups["Key"].Captures
                        .Cast<Capture>().Select((a, i) => new {Value = a.Value, i})
                        .Join(
                            match.Groups["Value"].Captures.Cast<Capture>().Select((b, i) => new {Value = b.Value, i}),
                            cpKey => cpKey.i,
                            cpValue => cpValue.i,
                            (cpKey, cpValue) => new KeyValuePair<string, string>(cpKey.Value, cpValue.Value)
                        )
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            })
            .ToList();
    }

    public static string RemoveHtmlTable(string html)
    {
        // Newlines are removed so the patterns can span lines. Input without a table comes back
        // unchanged, newlines included.
        _htmlText = html.Replace("\n", "");
        if (!IsTable())
            return html;

        // Outer elements go first, and thead must go before th, whose pattern would also match an
        // opening <thead>. "<tr><td>1</td><td>2</td></tr>" ends as "12".
        RemoveTableTag();
        RemoveTheadTag();
        RemoveTbodyTag();
        RemoveTfootTag();
        RemoveTrTag();
        RemoveThTag();
        RemoveTdTag();
        return _htmlText;
    }

    private static bool IsTable()
    {
        var tableRegex = new Regex(PatternTableTag);
        var matchCollection = tableRegex.Matches(_htmlText);
        return matchCollection.Count > 0;
    }

    private static void RemoveTableTag()
    {
        RemoveByTag(PatternTableTag);
    }

    private static void RemoveTdTag()
    {
        RemoveByTag(PatternTdTag);
    }

    private static void RemoveTrTag()
    {
        RemoveByTag(PatternTrTag);
    }

    public static void RemoveThTag()
    {
        RemoveByTag(PatternThTag);
    }

    private static void RemoveTbodyTag()
    {
        RemoveByTag(PatternTbodyTag);
    }

    private static void RemoveTheadTag()
    {
        RemoveByTag(PatternTheadTag);
    }

    private static void RemoveTfootTag()
    {
        RemoveByTag(PatternTfootTag);
    }

    /// <summary>
    /// Matches are taken once from the current text, then each is found again by its text rather
    /// than its index, so positions shifted by earlier replacements do not matter.
    /// </summary>
    private static void RemoveByTag(string pattern)
    {
        var tableRegex = new Regex(pattern);

        var matchCollection = tableRegex.Matches(_htmlText);
        for (var i = 0; i < matchCollection.Count; i++)
            ReplaceTag(i, matchCollection);
    }

    /// <summary>
    /// Replaces the first ordinal occurrence of the match with its inner text.
    /// </summary>
    private static void ReplaceTag(int index, MatchCollection tags)
    {
        var tag = tags[index];
        var allText = _htmlText;
        var tagText = tag.Groups["tagtext"].Value;
        var findIndex = allText.IndexOf(tag.Value, StringComparison.Ordinal);
        var stringBuilder = new StringBuilder(allText);
        stringBuilder.Remove(findIndex, tag.Value.Length);
        stringBuilder.Insert(findIndex, tagText);
        _htmlText = stringBuilder.ToString();
    }

    public class HtmlTagNode
    {
        public string Tag { get; set; }
        public string Content { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
    }
}
