/*
 * Builds content-browsing requests under /api/contents and parses their list replies into typed
 * records. The GET builders follow a drill-down: a publisher's string id selects its subjects, a
 * subject's selects its book volumes, and a book volume's selects its sections. Each of these ids
 * is spliced into the path as given. Most parsed records derive from ContentResponse, which reads
 * id and name and forms a key from a type label and the id. Each ContentsResponse list exposes
 * those keys through OwnContentKeys, rebuilt on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

public class APIContents
{
    // module name : contents
    private static string Module
    {
        get
        {
            return ServerDef.Host + "/api/contents";
        }
    }

    public static ValderixRequest DoingSections()
    {
        return new ValderixRequest(Module + "/doing_sections", needToken: true);
    }

    /// <summary>
    /// MiniJSON first turns the id list into a JSON string, so [3, 7] is sent as the text "[3,7]"
    /// in one field. GetSectionsByBookVolume instead passes its list object unchanged.
    /// </summary>
    public static ValderixRequest UpdateDoingSection(List<int> sectionIDs)
    {
        var postParams = new Dictionary<string, object> { { "section_ids", Json.Serialize(sectionIDs) } };

        return new ValderixRequest(Module + "/update_doing_sections", postParams, needToken: true);
    }

    public static ValderixRequest OwnBookContents()
    {
        return new ValderixRequest(Module + "/own_book_contents", needToken: true);
    }

    public static ValderixRequest Publishers()
    {
        return new ValderixRequest(Module + "/publishers", needToken: true, httpMethod: BestHTTP.HTTPMethods.Get);
    }

    /// <summary>
    /// The id is concatenated as is, so Subjects("ab12") targets
    /// /api/contents/publishers/ab12/subjects. Characters that would need escaping pass through
    /// unchanged, and the same holds for BookVolumes and Sections.
    /// </summary>
    public static ValderixRequest Subjects(string publisherObId)
    {
        return new ValderixRequest(Module + "/publishers/" + publisherObId + "/subjects", needToken: true, httpMethod: BestHTTP.HTTPMethods.Get);
    }

    public static ValderixRequest BookVolumes(string subjectObId)
    {
        return new ValderixRequest(Module + "/subjects/" + subjectObId + "/book_volumes", needToken: true, httpMethod: BestHTTP.HTTPMethods.Get);
    }

    public static ValderixRequest Sections(string bookVolumeObId)
    {
        return new ValderixRequest(Module + "/book_volumes/" + bookVolumeObId + "/sections", needToken: true, httpMethod: BestHTTP.HTTPMethods.Get);
    }
    
    /// <summary>
    /// Unlike the other builders, this one builds its URL from ServerDef.Host directly and posts to
    /// choose_question/get_sections.json with gzip. It sends integer ids rather than the string ids
    /// used by the GET builders.
    /// </summary>
    public static ValderixRequest GetSectionsByBookVolume(List<int> bookVolumeIds)
    {
        var postParams = new Dictionary<string, object>
                    {
                        { "book_volumes_id", bookVolumeIds }
                    };
        return new ValderixRequest(ServerDef.Host + "/choose_question/get_sections.json", postParams, needToken: true, isGzipType: true);
    }

    // ----------- response
    public abstract class ContentsResponse
    {
        /// <summary>
        /// Each implementation projects its records' OwnContentKey values into a fresh array on
        /// every get, so callers that read it repeatedly get a new array each time.
        /// </summary>
        public abstract IReadOnlyList<string> OwnContentKeys { get; }
    }

    public abstract class ContentResponse
    {
        public int Id { get; }

        public string Name { get; }

        protected abstract string ContentType { get; }

        /// <summary>
        /// The key is the type label, an underscore and the numeric id, so a publisher with id 12
        /// yields "Publisher_12". DoingSectionResponse uses the same "Section" label, so a doing
        /// section and a section with equal ids produce the same key.
        /// </summary>
        public string OwnContentKey
        {
            get
            {
                return ContentType + "_" + Id;
            }
        }

        /// <summary>
        /// id and name are required, and a missing key throws KeyNotFoundException. Convert.ToInt32
        /// accepts boxed numeric values such as long or double, rounding the latter.
        /// </summary>
        protected ContentResponse(IReadOnlyDictionary<string, object> responseData)
        {
            Id = Convert.ToInt32(responseData["id"]);
            Name = responseData["name"].ToString();
        }
    }

    public class PublishersResponse : ContentsResponse
    {
        public IReadOnlyList<PublisherResponse> AllPublishers { get; }

        public override IReadOnlyList<string> OwnContentKeys
        {
            get
            {
                return AllPublishers.Select(publisherResponse => publisherResponse.OwnContentKey).ToArray();
            }
        }

        /// <summary>
        /// Each element must be a Dictionary&lt;string, object&gt;, otherwise the cast throws
        /// InvalidCastException. ToArray parses the whole list inside the constructor.
        /// </summary>
        public PublishersResponse(IEnumerable<object> responseData)
        {
            AllPublishers = responseData.Select(publisherResponse => new PublisherResponse((Dictionary<string, object>)publisherResponse)).ToArray();
        }

        public class PublisherResponse : ContentResponse
        {
            protected override string ContentType
            {
                get
                {
                    return "Publisher";
                }
            }

            public string ObfuscatedId { get; }

            public PublisherResponse(IReadOnlyDictionary<string, object> responseData) : base(responseData)
            {
                ObfuscatedId = responseData["obfuscated_id"].ToString();
            }
        }
    }

    public class SubjectsResponse : ContentsResponse
    {
        public  IReadOnlyList<SubjectResponse> AllSubjects { get; }

        public override IReadOnlyList<string> OwnContentKeys
        {
            get
            {
                return AllSubjects.Select(subjectResponse => subjectResponse.OwnContentKey).ToArray();
            }
        }

        public SubjectsResponse(IEnumerable<object> responseData)
        {
            AllSubjects = responseData.Select(subjectResponse => new SubjectResponse((Dictionary<string, object>)subjectResponse)).ToArray();
        }

        public class SubjectResponse : ContentResponse
        {
            protected override string ContentType
            {
                get
                {
                    return "Subject";
                }
            }

            public string ObfuscatedId { get; }

            public int PublisherId { get; }

            public SubjectResponse(IReadOnlyDictionary<string, object> responseData) : base(responseData)
            {
                ObfuscatedId = responseData["obfuscated_id"].ToString();
                // publisher_id is optional and reads as 0 when absent, whereas the string id key
                // must be present.
                PublisherId = responseData.ContainsKey("publisher_id") ? Convert.ToInt32(responseData["publisher_id"]) : 0;
            }
        }
    }

    public class BookVolumesResponse : ContentsResponse
    {
        public IReadOnlyList<BookVolumeResponse> AllBookVolumes { get; }

        public override IReadOnlyList<string> OwnContentKeys
        {
            get
            {
                return AllBookVolumes.Select(bookVolumeResponse => bookVolumeResponse.OwnContentKey).ToArray();
            }
        }

        public BookVolumesResponse(IEnumerable<object> responseData)
        {
            AllBookVolumes = responseData.Select(bookVolumeResponse => new BookVolumeResponse((Dictionary<string, object>)bookVolumeResponse)).ToArray();
        }

        public class BookVolumeResponse : ContentResponse
        {
            protected override string ContentType
            {
                get
                {
                    return "BookVolume";
                }
            }

            public string ObfuscatedId { get; }

            public int Year { get; }

            public int Grade { get; }

            public int Number { get; }

            public int SubjectId { get; }

            public BookVolumeResponse(IReadOnlyDictionary<string, object> responseData) : base(responseData)
            {
                Year = Convert.ToInt32(responseData["year"]);
                // grade may be present but null, and it then becomes -1. The key itself must
                // exist, unlike subject_id, which may be left out and then reads 0.
                Grade = responseData["grade"] != null ? Convert.ToInt32(responseData["grade"]) : -1;
                Number = Convert.ToInt32(responseData["number"]);
                ObfuscatedId = responseData["obfuscated_id"].ToString();
                SubjectId = responseData.ContainsKey("subject_id") ? Convert.ToInt32(responseData["subject_id"]) : 0;
            }
        }
    }

    public class SectionsResponse : ContentsResponse
    {
        public IReadOnlyList<SectionResponse> AllSections { get; }

        public override IReadOnlyList<string> OwnContentKeys
        {
            get
            {
                return AllSections.Select(sectionResponse => sectionResponse.OwnContentKey).ToArray();
            }
        }

        public SectionsResponse(IEnumerable<object> responseData)
        {
            AllSections = responseData.Select(sectionResponse => new SectionResponse((Dictionary<string, object>)sectionResponse)).ToArray();
        }

        public class SectionResponse : ContentResponse
        {
            protected override string ContentType
            {
                get
                {
                    return "Section";
                }
            }

            public int Number { get; }

            public int BookVolumeId { get; }

            public float FinishRatio { get; }

            public IReadOnlyList<SectionResponse> SubSections { get; }

            public SectionResponse(IReadOnlyDictionary<string, object> responseData) : base(responseData)
            {
                Number = Convert.ToInt32(responseData["number"]);
                BookVolumeId = responseData.ContainsKey("book_volume_id") ? Convert.ToInt32(responseData["book_volume_id"]) : 0;
                // Child sections are parsed recursively with this same constructor, to any depth.
                // A missing "sections" key and an empty list both give null rather than an empty
                // list, so callers must null-check before enumerating.
                SubSections = responseData.ContainsKey("sections") ?
                                  ((List<object>)responseData["sections"]).Count > 0 ?
                                    ((List<object>)responseData["sections"]).Select(sectionResponse => new SectionResponse((Dictionary<string, object>)sectionResponse)).ToArray() 
                                    :null 
                                    :
                                        null;

                // finish_ratio is optional and defaults to 0. A present value such as 0.5 is
                // converted with Convert.ToSingle.
                FinishRatio = responseData.ContainsKey("finish_ratio") ? Convert.ToSingle(responseData["finish_ratio"]) : (float)0.0;
            }
        }
    }

    public class DoingSectionsResponse
    {
        public IReadOnlyList<DoingSectionResponse> DoingSections { get; }

        /// <summary>
        /// This type does not derive from ContentsResponse, so the list has no OwnContentKeys,
        /// though each item still has its own key.
        /// </summary>
        public DoingSectionsResponse(IEnumerable<object> responseData)
        {
            DoingSections = responseData.Select(doingSectionResponse => new DoingSectionResponse((Dictionary<string, object>)doingSectionResponse)).ToArray();
        }

        public class DoingSectionResponse : ContentResponse
        {
            protected override string ContentType
            {
                get
                {
                    return "Section";
                }
            }

            public int Number { get; }

            public string Source { get; }

            public int Grade { get; }

            public DoingSectionResponse(IReadOnlyDictionary<string, object> responseData) : base(responseData)
            {
                Number = Convert.ToInt32(responseData["number"]);
                Source = responseData["source"].ToString();
                // Grade is handled as in BookVolumeResponse: a null grade becomes -1, while a
                // missing key throws. source is required and kept as text.
                Grade = responseData["grade"] != null ? Convert.ToInt32(responseData["grade"]) : -1;
            }
        }
    }
    
    public class OwnBookContentsResponse
    {
        public IReadOnlyList<string> OwnBookContents { get; }

        public OwnBookContentsResponse(IEnumerable<object> responseData)
        {
            // Each element is turned into text with ToString, so a number 5 becomes "5"; a null
            // element throws NullReferenceException.
            OwnBookContents = responseData.Select(ownBookContentResponse => ownBookContentResponse.ToString()).ToArray();
        }
    }
}
