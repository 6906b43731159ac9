using System;
using UniRx.Async;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BookVolume : Content
{
    public const string SourceType = "BookVolume";

    public int id { get; set; }
    public int subject_id { get; set; }
    public string obfuscated_id { get; set; }
    public int year { get; set; }
    public int grade { get; set; }
    public bool semester { get; set; }
    public int number { get; set; }
    public int class_term { get; set; }
    public int book_type_id { get; set; }
    public string name { get; set; }

    public List<Section> sections
    {
        // Builds a new list on every read by casting each child, so it throws if any child is not
        // a Section.
        get { return children.Select(c => (Section)c).ToList(); }
    }

    public BookVolume() : base(null) { }
    public BookVolume(Content parent) : base(parent) { }

    protected override string OwnContentKey
    {
        get { return "BookVolume_" + id.ToString(); }
    }    

    /// <summary>
    /// id and name are required: if either key is missing, the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public static BookVolume ParseBookVolume(Dictionary<string, object> bookVolumeData, Subject parent = null)
    {
        BookVolume bookVolume = new BookVolume(parent)
        {
            id = Convert.ToInt32(bookVolumeData["id"]),
            name = bookVolumeData["name"].ToString(),
        };

        if (bookVolumeData.ContainsKey("obfuscated_id"))
        {
            bookVolume.obfuscated_id = bookVolumeData["obfuscated_id"].ToString();
        }
        if (bookVolumeData.ContainsKey("subject_id"))
        {
            bookVolume.subject_id = Convert.ToInt32(bookVolumeData["subject_id"]);
        }
        if (bookVolumeData.ContainsKey("year"))
        {
            bookVolume.year = Convert.ToInt32(bookVolumeData["year"]);
        }
        if (bookVolumeData.ContainsKey("grade"))
        {
            bookVolume.grade = Convert.ToInt32(bookVolumeData["grade"]);
        }
        if (bookVolumeData.ContainsKey("semester"))
        {
            bookVolume.semester = Convert.ToBoolean(bookVolumeData["semester"]);
        }
        if (bookVolumeData.ContainsKey("number"))
        {
            bookVolume.number = Convert.ToInt32(bookVolumeData["number"]);
        }
        if (bookVolumeData.ContainsKey("class_term"))
        {
            bookVolume.class_term = Convert.ToInt32(bookVolumeData["class_term"]);
        }
        if (bookVolumeData.ContainsKey("book_type_id"))
        {
            bookVolume.book_type_id = Convert.ToInt32(bookVolumeData["book_type_id"]);
        }
        // The year is appended to the display name only when it is positive, so name "Algebra"
        // with year 3 becomes "Algebra(3)", while year 0 leaves the name unchanged.
        if (bookVolume.year > 0)
        {
            bookVolume.name = string.Format("{0}({1})", bookVolume.name, bookVolume.year);
        }
        return bookVolume;
    }

    public async override UniTask RefreshChildren()
    {
        // Once the sections are loaded, this returns without a request; SetNeedRefresh must be
        // called to load them again.
        if (!isNeedRefresh) 
            return;

        var request = Singleton<RequestManager>.Instance.DoQueryAsync(
            APIContents.Sections(obfuscated_id), 
            BestHTTP.HTTPMethods.Post);
        var response = await request;
        
        // Children are cleared only after the response arrives, so the old sections stay readable
        // while the request is awaited.
        children.Clear();
        foreach(var sectionData in response.GetListJsonData())
        {
            Section section = Section.ParseSection(sectionData as Dictionary<string, object>, this);
            children.Add(section);
        }
        isNeedRefresh = false;
        children = children.OrderBy(s => ((Section)s).number).ToList();
        // Runs after sorting and after the flag is reset, so it receives the volume with its
        // final, ordered sections.
        await Singleton<PublisherDataManager>.Instance.RefreshSectionWithoutQuestion(this);
    }
}
