/*
 * Extends uGUI Text so that a and text_link tags become colored, clickable regions. On each mesh
 * rebuild, OnPopulateMesh swaps in output text where every match is replaced by its content in a
 * color tag, lets Text build the mesh, then restores the original string. It then rebuilds
 * _textLinkInfos, estimating each link's vertex range from character positions at four vertices
 * per character. It walks those vertices to collect one box per rendered line of the link. A click
 * converts the pointer to local coordinates, finds the first link whose box contains it, and
 * raises onTextLinkClick plus the anchor, go-to-map or view-essay event matching its tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextLink : Text, IPointerClickHandler
{
    [System.Serializable]
    public class TextLinkClickEvent : UnityEvent<Dictionary<string, string>> { }
    
    [System.Serializable]
    public class TextLinkGoToMapClickEvent : UnityEvent<string, int, int> { }
    
    [System.Serializable]
    public class TextLinkViewEssayClickEvent : UnityEvent<int> { }
    [System.Serializable]
    public class AnchorClickEvent : UnityEvent<string> { }

    /// <summary>
    /// Per-link data rebuilt on every mesh build: the vertex range, its line boxes in local space,
    /// and the parsed tag.
    /// </summary>
    private class TextLinkInfo
    {
        public int startIndex;
        public int endIndex;
        public string name;
        public readonly List<Rect> boxes = new List<Rect>();
        public HtmlUtils.HtmlTagNode tagNode;
    }

    public AnchorClickEvent onAnchorClick = new AnchorClickEvent();
    public TextLinkClickEvent onTextLinkClick = new TextLinkClickEvent();
    public TextLinkGoToMapClickEvent onGoToMap = new TextLinkGoToMapClickEvent();
    public TextLinkViewEssayClickEvent onViewEssay = new TextLinkViewEssayClickEvent();

    private const string TagAnchor = "a";
    private const string TagTextLink = "text_link";
    private const string TypeGoToMap = "goto_map";
    private const string TypeViewEssay = "view_essay";
    
    /// <summary>
    /// Shared by every TextLink instance and emptied at the start of each GetOutputText call.
    /// </summary>
    private static readonly StringBuilder TextBuilder = new StringBuilder();
    private readonly List<TextLinkInfo> _textLinkInfos = new List<TextLinkInfo>();
    private bool _isCreatingTextLinkInfos = true;

    public Color textLinkColor;
    /// <summary>
    /// Both scan the links found on the last mesh build, so they return false and 0 before the
    /// first OnPopulateMesh.
    /// </summary>
    public bool HasTextLinkViewEssay => _textLinkInfos.Exists(textLinkInfo => textLinkInfo.tagNode.Tag == TagTextLink && textLinkInfo.tagNode.Attributes.ContainsKey("type") && textLinkInfo.tagNode.Attributes["type"] == TypeViewEssay);
    public int FirstTextLinkEssayQid
    {
        get
        {
            var textLinkInfo = _textLinkInfos.FirstOrDefault(textLinkInfo => textLinkInfo.tagNode.Tag == TagTextLink && textLinkInfo.tagNode.Attributes.ContainsKey("type") && textLinkInfo.tagNode.Attributes["type"] == TypeViewEssay);
            if (textLinkInfo == null) return 0;
            if (!textLinkInfo.tagNode.Attributes.ContainsKey("qid")) return 0;

            // int.Parse throws if qid is not numeric.
            return int.Parse(textLinkInfo.tagNode.Attributes["qid"]);
        }
    }
    
    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        // m_Text is swapped only for the base mesh build, so the stored text keeps its link tags.
        var originalText = m_Text;
        m_Text = GetOutputText();

        base.OnPopulateMesh(toFill);
        // Counts non-whitespace characters with link tags stripped; e.g. "Go <text_link
        // ...>Map</text_link>!" gives GoMap!, 6 characters, so exactly 24 vertices means one quad
        // per non-whitespace character.
        var isPureText = GetPureTextLength(originalText) * 4 == toFill.currentVertCount;
        GetTextLinkInfos(originalText, isPureText);
        
        var vert = new UIVertex();
        m_Text = originalText;

        // calculate boxes for mouse over detection
        foreach (var linkInfo in _textLinkInfos)
        {
            linkInfo.boxes.Clear();
            // A link whose first vertex lies past the generated vertices gets no boxes and cannot
            // be clicked.
            if (linkInfo.startIndex >= toFill.currentVertCount)
            {
                continue;
            }

            toFill.PopulateUIVertex(ref vert, linkInfo.startIndex);
            var pos = vert.position;
            var bounds = new Bounds(pos, Vector3.zero);
            for (var i = linkInfo.startIndex + 1; i <= linkInfo.endIndex; i++)
            {
                if (i >= toFill.currentVertCount)
                {
                    break;
                }
				
                toFill.PopulateUIVertex(ref vert, i);
                pos = vert.position;
                // A vertex left of the current box's minimum x is taken as the start of a wrapped
                // line, so the box so far is closed and a new one begun.
                if (pos.x < bounds.min.x) // new line
                {
                    linkInfo.boxes.Add(new Rect(bounds.min, bounds.size));
                    bounds = new Bounds(pos, Vector3.zero);
                }
                else
                {
                    bounds.Encapsulate(pos); // expand bounds
                }
            }
            // Closes the box for the last line of the link.
            linkInfo.boxes.Add(new Rect(bounds.min, bounds.size));
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Vector2 local;
        // Converts the screen point into the rect transform's local space, the same space as the
        // vertex positions the boxes came from.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position,
            eventData.pressEventCamera, out local);

        foreach (var linkInfo in _textLinkInfos)
        {
            var boxes = linkInfo.boxes;
            for (var j = 0; j < boxes.Count; ++j)
            {
                // The first link with a containing box wins and the search stops.
                if (!boxes[j].Contains(local)) continue;
                HandleTextLinkClick(linkInfo);
                return;
            }
        }
    }

    private string GetOutputText()
    {
        // The shared builder still holds the previous call's output, so it is cleared first.
        TextBuilder.Length = 0;
        
        var indexText = 0;
        // text still holds the original string here, since m_Text is only assigned after this
        // method returns.
        var sanitizedHtml = HtmlUtils.SanitizeHtml(text, TagAnchor, TagTextLink);
        var textMatchCollection = HtmlUtils.ExtractShallowHtmlTagMatchCollection(sanitizedHtml);

        foreach (Match match in textMatchCollection)
        {
            TextBuilder.Append(sanitizedHtml.Substring(indexText, match.Index - indexText));

            // Link tags are dropped and only their content is kept, recolored with textLinkColor.
            var hexColor ="#" + ColorUtility.ToHtmlStringRGB(textLinkColor);
            TextBuilder.Append("<color=" + hexColor + ">");
            var content = match.Groups["Content"].Value;
            TextBuilder.Append(content);
            TextBuilder.Append("</color>");

            indexText = match.Index + match.Length;
        }
        
        TextBuilder.Append(sanitizedHtml.Substring(indexText, sanitizedHtml.Length - indexText));
        return TextBuilder.ToString();
    }

    private static int GetPureTextLength(string originalText)
    {
        var builder = new StringBuilder();
        var indexText = 0;

        var sanitizedHtml = HtmlUtils.SanitizeHtml(originalText, TagAnchor, TagTextLink);
        var textMatchCollection = HtmlUtils.ExtractShallowHtmlTagMatchCollection(sanitizedHtml);
        foreach (Match match in textMatchCollection)
        {
            builder.Append(sanitizedHtml.Substring(indexText, match.Index - indexText));
            
            var content = match.Groups["Content"].Value;
            builder.Append(content);

            indexText = match.Index + match.Length;
        }

        builder.Append(sanitizedHtml.Substring(indexText, sanitizedHtml.Length - indexText));
        return GetPureText(builder.ToString()).Length;
    }

    private static string GetPureText(string textWithSpacesAndNewlines)
    {
        // Removes all whitespace, including spaces and newlines, so lengths count only the
        // non-whitespace characters that isPureText compares against the vertex count.
        return Regex.Replace(textWithSpacesAndNewlines.ToString(), "\\s+", string.Empty);
    }

    /// <summary>
    /// Rebuilds _textLinkInfos from the original text. With isPureText, positions count only
    /// non-whitespace characters, e.g. "Go " before Map gives start 2 and end 2+3-1 = 4, so
    /// vertices 8 to 19; otherwise positions are raw builder lengths that include the color tags
    /// inserted before each link, and the end also covers its closing &lt;/color&gt;.
    /// </summary>
    private void GetTextLinkInfos(string originalText, bool isPureText)
    {
        var builder = new StringBuilder();
        var indexText = 0;

        var sanitizedHtml = HtmlUtils.SanitizeHtml(originalText, TagAnchor, TagTextLink);
        var textMatchCollection = HtmlUtils.ExtractShallowHtmlTagMatchCollection(sanitizedHtml);

        _textLinkInfos.Clear();
        
        foreach (Match match in textMatchCollection)
        {
            builder.Append(sanitizedHtml.Substring(indexText, match.Index - indexText));
            // Counts only the non-whitespace characters before this link, including the content of
            // earlier links.
            var start = GetPureText(builder.ToString()).Length;

            if (!isPureText)
            {
                var hexColor = "#" + ColorUtility.ToHtmlStringRGB(textLinkColor);
                builder.Append("<color=" + hexColor + ">");
                start = builder.Length;
            }
            
            var content = match.Groups["Content"].Value;
            var tag = match.Groups["Tag"].Value;
            var keyCaptures = match.Groups["Key"].Captures;
            var valueCaptures = match.Groups["Value"].Captures;
            // Keys and values are paired by capture position; ToDictionary throws on a repeated
            // key.
            var attributesDictionary = keyCaptures
                .Cast<Capture>()
                .Select((a, i) => new {Value = a.Value, i})
                .Join(valueCaptures.Cast<Capture>().Select((b, i) => new {Value = b.Value, i}), cpKey => cpKey.i, cpValue => cpValue.i, (cpKey, cpValue) => new {Key = cpKey.Value, Value = cpValue.Value})
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            
            var end = start + GetPureText(content).Length - 1;
            builder.Append(isPureText ? GetPureText(content) : content);

            if (!isPureText)
            {
                builder.Append("</color>");
                end = builder.Length - 1;
            }

            var textLinkInfo = new TextLinkInfo
            {
                startIndex = start * 4,
                endIndex = (end * 4) + 3,
                name = content,
                tagNode = new HtmlUtils.HtmlTagNode
                {
                    Tag = tag,
                    Content = content,
                    Attributes = attributesDictionary
                }
            };

            _textLinkInfos.Add(textLinkInfo);

            indexText = match.Index + match.Length;
        }

        if (_isCreatingTextLinkInfos)
        {
            _isCreatingTextLinkInfos = false;
        }
    }

    private void HandleTextLinkClick(TextLinkInfo textLinkInfo)
    {
        var tag = textLinkInfo.tagNode.Tag;
        var content = textLinkInfo.tagNode.Content;
        var attributes = textLinkInfo.tagNode.Attributes;

        // Raised first for every clicked link, with its full attribute dictionary, before any
        // tag-specific event.
        onTextLinkClick.Invoke(attributes);
        
        switch (tag)
        {
            case TagAnchor:
                if (attributes.ContainsKey("href"))
                {
                    onAnchorClick.Invoke(attributes["href"]);
                }
                break;
            case TagTextLink:
                // A text_link without a type raises only onTextLinkClick; x, y and qid go through
                // int.Parse, which throws on non-numeric values.
                if (!attributes.ContainsKey("type")) return;

                var type = attributes["type"];
                if (type == TypeGoToMap)
                {
                    if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
                    {
                        onGoToMap.Invoke(content, int.Parse(attributes["x"]), int.Parse(attributes["y"]));
                    }
                }
                else if (type == TypeViewEssay)
                {
                    if (attributes.ContainsKey("qid"))
                    {
                        onViewEssay.Invoke(int.Parse(attributes["qid"]));
                    }
                }
                break;
        }
    }
}
