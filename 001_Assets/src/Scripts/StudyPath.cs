/*
 * Section is a tree node that can nest further Sections. ParseSection builds one from JSON and
 * recursively parses any sections list into children sorted by number. Sections never fetch
 * children over the network: both constructors clear the refresh flag, and RefreshChildren is
 * inherited unchanged. Parsing does not set the publisher, subject and bookVolume links;
 * UpdateSubSectionParent copies them down.
 */
using System;
using UniRx.Async;
using System.Linq;
using System.Collections.Generic;

public class Section : Content
{
    public const string SourceType = "Section";
    public int id { get; set; }
    public int book_volume_id { get; set; }
    public int section_id { get; set; }
    public int number { get; set; }
    public string name { get; set; }
    public string source { get; set; }

    public Publisher publisher { get; set; }
    public Subject subject { get; set; }
    public BookVolume bookVolume { get; set; }

    public List<Section> sections
    {
        get { return children.Select(c => (Section)c).ToList(); }
    }

    public bool HasChildren()
    {
        return sections.Count > 0;
    }

    /// <summary>
    /// Sets the links on children and grandchildren only; deeper levels and this section itself are
    /// left unchanged.
    /// </summary>
    public void UpdateSubSectionParent(Publisher publisher, Subject subject, BookVolume bv)
    {
        if(sections.Count == 0)
            return;

        foreach(var section in sections)
        {
            section.publisher = publisher;
            section.subject = subject;
            section.bookVolume = bv;
            foreach(var subSection in section.sections)
            {
                subSection.publisher = publisher;
                subSection.subject = subject;
                subSection.bookVolume = bv;
            }
        }
    }

    public Section() : base(null)
    {
        isNeedRefresh = false;
    }
    
    public Section(Content parent) : base(parent)
    {
        isNeedRefresh = false;
    }

    protected override string OwnContentKey
    {
        get { return "Section_" + id.ToString(); }
    }

    /// <summary>
    /// id, name and number are required keys, while book_volume_id and sections are optional. An
    /// absent or empty sections list leaves children empty.
    /// </summary>
    public static Section ParseSection(Dictionary<string, object> sectionData, Content parent = null)
    {
        Section section = new Section(parent)
        {
            id = Convert.ToInt32(sectionData["id"]),
            name = sectionData["name"].ToString(),
            number = Convert.ToInt32(sectionData["number"]),
        };

        if (sectionData.ContainsKey("book_volume_id"))
        {
            section.book_volume_id = Convert.ToInt32(sectionData["book_volume_id"]);
        }

        if (!sectionData.ContainsKey("sections"))
            return section;

        var subSectionList = (List<object>)sectionData["sections"];
        if(subSectionList.Count <= 0)
            return section;

        section.children.Clear();
        foreach (var subSectionData in subSectionList)
        {
            section.children.Add(ParseSection(subSectionData as Dictionary<string, object>, section));
            // The list is re-sorted after each add, so children end in ascending number order; a
            // sub-list holding 3, 1, 2 ends as 1, 2, 3.
            section.children = section.children.OrderBy(s => ((Section)s).number).ToList();
        }
        return section;
    }
}
