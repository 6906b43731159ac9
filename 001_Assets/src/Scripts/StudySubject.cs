using System;
using UniRx.Async;
using System.Linq;
using System.Collections.Generic;

public class Subject : Content
{
    public const string SourceType = "Subject";

    public int id { get; set; }
    public string obfuscated_id { get; set; }
    public int publisher_id { get; set; }
    public string name { get; set; }

    public List<BookVolume> bookVolumes
    {
        get { return children.Select(c => (BookVolume)c).ToList(); }
    }

    public Subject() : base(null) { }
    public Subject(Content parent) : base(parent) { }

    protected override string OwnContentKey
    {
        get { return "Subject_" + id.ToString(); }
    }

    public static Subject ParseSubject(Dictionary<string, object> subjectData, Publisher parent = null)
    {
        Subject subject = new Subject(parent)
        {
            id = Convert.ToInt32(subjectData["id"]),
            name = subjectData["name"].ToString(),
            obfuscated_id = subjectData["obfuscated_id"].ToString()
        };
        if (subjectData.ContainsKey("publisher_id"))
        {
            subject.publisher_id = Convert.ToInt32(subjectData["publisher_id"]);
        }
        return subject;
    }

    public async override UniTask RefreshChildren()
    {
        if (!isNeedRefresh) 
            return;

        var request = Singleton<RequestManager>.Instance.DoQueryAsync(
            APIContents.BookVolumes(obfuscated_id), 
            BestHTTP.HTTPMethods.Post);
        var response = await request;        
        
        children.Clear();
        foreach(var bvData in response.GetListJsonData())
        {
            BookVolume bookVolume = BookVolume.ParseBookVolume(bvData as Dictionary<string, object>, this);
            children.Add(bookVolume);
        }
        // Volumes that share a number keep their response order, because OrderBy is stable.
        children = children.OrderBy(b => ((BookVolume)b).number).ToList();
        isNeedRefresh = false;
    }
}
