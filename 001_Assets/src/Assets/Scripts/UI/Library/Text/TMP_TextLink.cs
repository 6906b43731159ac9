/*
 * Turns link markup in a TextMeshPro text into colored, clickable TMP links and routes clicks on
 * them to UnityEvents. Awake installs a TextLinkPreprocessor as the text's preprocessor. Each time
 * TMP preprocesses the text, a TextLinkParser turns every shallow tag match into a node keyed by a
 * hash, and each match is replaced by a <link=hash> wrapper in the configured color. A click finds
 * the TMP link under the pointer and reads its hash back as the link ID. It then looks the node up
 * in the parser from the most recent preprocess, raising onAnchorClick for anchors and onGoToMap
 * or onViewEssay for text_link tags, depending on their type attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using MiniJSON;

[RequireComponent(typeof(TMP_Text))]
public class TMP_TextLink : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class TextLinkGoToMapClickEvent : UnityEvent<string, int, int> { }

    [System.Serializable]
    public class TextLinkViewEssayClickEvent : UnityEvent<int> { }
    
    [System.Serializable]
    public class AnchorClickEvent : UnityEvent<string> { }
    
    private const string TagAnchor = "a";
    private const string TagTextLink = "text_link";
    private const string TypeGoToMap = "goto_map";
    private const string TypeViewEssay = "view_essay";
    
    public AnchorClickEvent onAnchorClick = new AnchorClickEvent();
    public TextLinkGoToMapClickEvent onGoToMap = new TextLinkGoToMapClickEvent();
    public TextLinkViewEssayClickEvent onViewEssay = new TextLinkViewEssayClickEvent();

    [SerializeField] private Color textLinkColor;
    
    /// <summary>
    /// Both read the parser built by the most recent PreprocessText call, so they reflect the text
    /// TMP last preprocessed; FirstTextLinkEssayQid is 0 when there is no view_essay link or it has
    /// no qid.
    /// </summary>
    public bool HasTextLinkViewEssay => TextPreprocessor.Parser.HasViewEssay;
    public int FirstTextLinkEssayQid => TextPreprocessor.Parser.FirstEssayQid;
    /// <summary>
    /// Resolved with GetComponent on every access; RequireComponent ensures a TMP_Text sits on the
    /// same object.
    /// </summary>
    private TMP_Text Text => GetComponent<TMP_Text>();
    
    private TextLinkPreprocessor TextPreprocessor { get; set; }
    
    private void Awake()
    {
        // The preprocessor is made once per component and holds the color and the last parser for
        // this one text.
        TextPreprocessor = TextLinkPreprocessor.Create(textLinkColor);
        // From here on TMP passes its text through PreprocessText before layout, which is what
        // inserts the <link> tags that clicks rely on.
        Text.textPreprocessor = TextPreprocessor;
    }
    private void OnDestroy()
    {
        TextPreprocessor = null;
        Text.textPreprocessor = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Gives the index into textInfo.linkInfo of the link under the screen position, or -1 when
        // no link is hit.
        var linkIndex = TMP_TextUtilities.FindIntersectingLink(Text, eventData.position, null);
        if (linkIndex == -1) return;

        var textInfo = Text.textInfo;
        var linkInfo = textInfo.linkInfo[linkIndex];
        // The link ID is the hash string written by TagNodeToTMPLinkText, so it maps back to the
        // node that produced that link.
        var hash = linkInfo.GetLinkID();
        // HtmlTagNodeFromHash uses First, which throws if no stored pair carries this hash.
        HandleTextLinkClick(TextPreprocessor.Parser.HtmlTagNodeFromHash(hash));
    }

    private void HandleTextLinkClick(HtmlUtils.HtmlTagNode htmlTagNode)
    {
        // Tags other than a and text_link do nothing, as do an a without href and a text_link
        // without a type or without the attributes its type needs; x, y and qid go through
        // int.Parse, which throws on non-numeric values.
        var tag = htmlTagNode.Tag;
        var content = htmlTagNode.Content;
        var attributes = htmlTagNode.Attributes;
        
        switch (tag)
        {
            case TagAnchor:
                if (attributes.ContainsKey("href"))
                {
                    onAnchorClick.Invoke(attributes["href"]);
                }
                break;
            case TagTextLink:
                if (!attributes.ContainsKey("type")) return;

                var type = attributes["type"];
                if (type == TypeGoToMap)
                {
                    if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
                    {
                        // The link's visible content is passed first, alongside the parsed map
                        // coordinates.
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
    
    /// <summary>
    /// Parses a text once into tag nodes and pairs each with a hash, in match order;
    /// TextLinkPreprocessor depends on that order when it replaces the i-th match with the i-th
    /// node.
    /// </summary>
    private class TextLinkParser
    {
        private TextLinkParser(string text)
        {
            // The parser sanitizes the raw text itself with the same two tag names as
            // PreprocessText, so both walk the same list of matches.
            var processedText = HtmlUtils.SanitizeHtml(text, TagAnchor, TagTextLink);
            HashedHtmlTagNodes = CreateHashedHtmlTagNodes(ParseHtmlTagNodes(processedText));
        }
        
        public IReadOnlyList<KeyValuePair<string, HtmlUtils.HtmlTagNode>> HashedHtmlTagNodes { get; }

        public HtmlUtils.HtmlTagNode HtmlTagNodeFromHash(string hash)
        {
            return HashedHtmlTagNodes.First(hashedHtmlTagNode => hashedHtmlTagNode.Key == hash).Value;
        }

        /// <summary>
        /// Rebuilt as a new array each time it is read.
        /// </summary>
        private IReadOnlyList<HtmlUtils.HtmlTagNode> HtmlTagNodes => HashedHtmlTagNodes.Select(pair => pair.Value).ToArray();
        
        private HtmlUtils.HtmlTagNode FirstEssayTagNode => HtmlTagNodes.FirstOrDefault(htmlTagNode => htmlTagNode.Tag == TagTextLink && htmlTagNode.Attributes.ContainsKey("type") && htmlTagNode.Attributes["type"] == TypeViewEssay);
        public bool HasViewEssay => FirstEssayTagNode != null;
        /// <summary>
        /// Returns 0 when there is no view_essay node or it lacks qid; otherwise int.Parse of qid,
        /// e.g. qid="42" gives 42.
        /// </summary>
        public int FirstEssayQid => FirstEssayTagNode == null || !FirstEssayTagNode.Attributes.ContainsKey("qid") ? 0 : int.Parse(FirstEssayTagNode.Attributes["qid"]);

        private static HtmlUtils.HtmlTagNode[] ParseHtmlTagNodes(string text)
        {
            var htmlTagNodes = new List<HtmlUtils.HtmlTagNode>();
            var matchCollection = HtmlUtils.ExtractShallowHtmlTagMatchCollection(text);
            foreach (Match match in matchCollection)
            {
                var content = match.Groups["Content"].Value;
                var tag = match.Groups["Tag"].Value;
                var keyCaptures = match.Groups["Key"].Captures;
                var valueCaptures = match.Groups["Value"].Captures;
                // Pairs the i-th Key capture with the i-th Value capture by joining on position,
                // e.g. keys [type, qid] and values [view_essay, 12] give {type: view_essay, qid:
                // 12}; a key with no value at its position is dropped, and ToDictionary throws on
                // a repeated key.
                var attributes = keyCaptures
                    .Cast<System.Text.RegularExpressions.Capture>()
                    .Select((a, i) => new {a.Value, i})
                    .Join(valueCaptures.Cast<System.Text.RegularExpressions.Capture>().Select((b, i) => new {b.Value, i}), cpKey => cpKey.i, cpValue => cpValue.i, (cpKey, cpValue) => new {Key = cpKey.Value, Value = cpValue.Value})
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                var node = new HtmlUtils.HtmlTagNode
                {
                    Tag = tag,
                    Content = content,
                    Attributes = attributes
                };
                
                htmlTagNodes.Add(node);
            }
            
            return htmlTagNodes.ToArray();
        }

        private static IReadOnlyList<KeyValuePair<string, HtmlUtils.HtmlTagNode>> CreateHashedHtmlTagNodes(IReadOnlyList<HtmlUtils.HtmlTagNode> htmlTagNodes)
        {
            // Select with an index passes each node's position to GetHtmlTagNodeHash, then Zip
            // pairs the hashes back with their nodes in the same order.
            return htmlTagNodes.Select(GetHtmlTagNodeHash).ToArray().Zip(htmlTagNodes, (hash, htmlTagNode) => new KeyValuePair<string, HtmlUtils.HtmlTagNode>(hash, htmlTagNode)).ToArray();
        }
        
        private static string GetHtmlTagNodeHash(HtmlUtils.HtmlTagNode htmlTagNode, int index)
        {
            // The index is serialized with tag, content and attributes, so two identical tags at
            // different positions produce different JSON and thus, barring a collision, different
            // hashes.
            return CalculateHash(Json.Serialize(TagNodeToDic(htmlTagNode, index))).ToString();
        }

        private static Dictionary<string, object> TagNodeToDic(HtmlUtils.HtmlTagNode htmlTagNode, int index)
        {
            var dic = new Dictionary<string, object>();
            dic.Add("tag", htmlTagNode.Tag);
            dic.Add("content", htmlTagNode.Content);
            dic.Add("attributes", htmlTagNode.Attributes);
            dic.Add("index", index);
            return dic;
        }
        
        // should return ulong because it should be unsigned 8 bytes
        private static ulong CalculateHash(string read)
        {
            // Starts from a fixed seed and, for each character, adds its code and multiplies by a
            // fixed constant; ulong arithmetic wraps modulo 2^64 in C#'s default unchecked
            // context, so long strings never fail on overflow.
            ulong hashedValue = 3074457345618258791ul;
            for (int i = 0; i < read.Length; i++)
            {
                hashedValue += read[i];
                hashedValue *= 3074457345618258799ul;
            }

            return hashedValue;
        }

        public static TextLinkParser Create(string text)
        {
            return new TextLinkParser(text);
        }
    }

    /// <summary>
    /// ITextPreprocessor that rewrites the text TMP is about to lay out, and keeps the parser from
    /// its last call so clicks and the essay properties can resolve link IDs.
    /// </summary>
    private class TextLinkPreprocessor : ITextPreprocessor
    {
        private TextLinkPreprocessor(Color color)
        {
            Color = color;
        }
        
        public TextLinkParser Parser { get; private set; }
        private Color Color { get; }

        public string PreprocessText(string text)
        {
            var processedText = HtmlUtils.SanitizeHtml(text, TagAnchor, TagTextLink);
            
            // Parser is replaced on every call, so link hashes always refer to the text TMP is
            // currently laying out.
            Parser = TextLinkParser.Create(text);
            return ParseTMPLinkText(processedText, Parser.HashedHtmlTagNodes, Color);
        }
        
        private static string ParseTMPLinkText(string text, IReadOnlyList<KeyValuePair<string, HtmlUtils.HtmlTagNode>> hashedHtmlTagNodes, Color color)
        {
            var textMatchCollection = HtmlUtils.ExtractShallowHtmlTagMatchCollection(text);

            // With no tag matches the text is returned unchanged.
            if (textMatchCollection.Count == 0) return text;

            var builder = new StringBuilder();
            var currentIndex = 0;
            for (var i = 0; i < textMatchCollection.Count; i++)
            {
                var match = textMatchCollection[i];
                // Copies the plain text between the previous match and this one, then the
                // replacement; the i-th match is paired with the i-th hashed node, since both come
                // from the same sanitized text.
                builder.Append(text.Substring(currentIndex, match.Index - currentIndex));
                builder.Append(TagNodeToTMPLinkText(hashedHtmlTagNodes[i].Key, hashedHtmlTagNodes[i].Value, color));
                currentIndex = match.Index + match.Length;
            }

            // Appends whatever follows the last match.
            builder.Append(text.Substring(currentIndex, text.Length - currentIndex));
            return builder.ToString();
        }
        
        private static string TagNodeToTMPLinkText(string htmlTagNodeHash, HtmlUtils.HtmlTagNode htmlTagNode, Color color)
        {
            var hexColor ="#" + ColorUtility.ToHtmlStringRGB(color);
            // Produces e.g. <link=HASH><#FF0000>Map</color></link> for red and content Map; a tag
            // with empty content is replaced by nothing, so it leaves no clickable link.
            return string.IsNullOrEmpty(htmlTagNode.Content) ? string.Empty : "<link=" + htmlTagNodeHash + "><" + hexColor + ">" + htmlTagNode.Content + "</color></link>";
        }

        /// <summary>
        /// It will be used for only 1 text component.
        /// If you desire to use for more than 1 text component, use an Array.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static TextLinkPreprocessor Create(Color color)
        {
            return new TextLinkPreprocessor(color);
        }
    }
}
