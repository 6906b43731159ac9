using System;
using UniRx.Async;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Root of the content tree. It is always built without a parent, so IsOwned checks only its own
/// key.
/// </summary>
public class Publisher : Content
{
    public const string SourceType = "Publisher";

    public int id { get; set; }
    public string name { get; set; }
    public string obfuscated_id { get; set; }

    public List<Subject> subjects
    {
        get { return children.Select(c => (Subject)c).ToList(); }
    }
    
    public Publisher() : base(null) { }
    
    protected override string OwnContentKey
    {
        get { return "Publisher_" + id.ToString(); }
    }
    
    public static Publisher ParsePublisher(Dictionary<string, object> publisherData)
    {
        Publisher publisher = new Publisher
        {
            id = Convert.ToInt32(publisherData["id"]),
            name = publisherData["name"].ToString()
        };
        publisher.obfuscated_id = publisherData["obfuscated_id"] == null ? publisher.obfuscated_id : publisherData["obfuscated_id"].ToString();
        return publisher;
    }

    public async override UniTask RefreshChildren()
    {
        if (!isNeedRefresh)
            return;

        var request = Singleton<RequestManager>.Instance.DoQueryAsync(
            APIContents.Subjects(obfuscated_id), 
            BestHTTP.HTTPMethods.Post);
        var response = await request;        
        
        // Children are replaced only after a successful response, and a failed request keeps the
        // flag set for a retry. Subjects stay in server order.
        children.Clear();
        foreach(var subjectData in response.GetListJsonData())
        {
            Subject subject = Subject.ParseSubject(subjectData as Dictionary<string, object>, this);
            children.Add(subject);
        }
        isNeedRefresh = false;
    }
}
