/*
 * An aggregate root that guides picking a book chapter through five content levels in fixed order:
 * publisher, subject, year, volume, chapter group. Publishers are loaded into the first level
 * together with the user's owned-book data. After that, each selected content loads its children,
 * which are then pushed into the next level. A next level with no available contents is skipped by
 * auto-selecting its first entry. Moving between levels replaces an immutable navigator. The class
 * also tracks doing chapters, chapter search and preferences. Most mutators check their order with
 * Contracts.Require and raise a domain event after the change.
 */
using System.Collections.Generic;
using Domain.Common;
using Models.Contents.ContentLevel;
using Models.Contents.Content.Chapter;
using Models.Contents.Content;
using Models.Contents.ContentLevel.Subject;
using Models.Contents.ContentLevel.ChapterGroup;
using Models.Contents.Content.Publisher;
using Models.Contents.ContentLevel.Publisher;
using Modules.Core.Domain.Entities;
using Models.Contents.ContentLevel.Year;
using Models.Contents.ContentLevel.Volume;
using Models.Contents.DoingChapters;
using Models.Contents.Preferences;

namespace Models.Contents
{
    public class ContentChoose : AggregateRoot
    {
        public ContentLevel.ContentLevel CurrentContentLevel => ContentLevelNavigator.CurrentContentLevel;
        public ContentLevel.ContentLevel NextContentLevel => ContentLevelNavigator.NextContentLevel;
        public ContentLevel.ContentLevel NextAvailableContentLevel => ContentLevelNavigator.NextAvailableContentLevel;

        /// <summary>
        /// Treats the current level as selectable. Callers inside this class check
        /// IsCurrentLevelContentSelected before relying on it.
        /// </summary>
        public Content.Content SelectedContent => CurrentContentLevel.AsSelectable().SelectedContent;

        public int SelectedContentLevelIndex => ContentLevelNavigator.CurrentContentLevelIndex;

        public IReadOnlyList<bool> IsContentLevelsSelected => ContentLevelNavigator.IsContentLevelsSelected;

        public IReadOnlyList<bool> IsContentLevelsNavigatable => ContentLevelNavigator.IsContentLevelsNavigatable;

        public bool HasNextContentLevel => ContentLevelNavigator.HasNextAvailableContentLevel;

        public bool HasPrevContentLevel => ContentLevelNavigator.HasPrevAvailableContentLevel;

        /// <summary>
        /// Short-circuit order means the index is read only after the level is confirmed loadable,
        /// selectable and loaded. The method returns false when the content at the index is already
        /// the selected one, so re-selecting the same entry is refused. The index is not
        /// range-checked here.
        /// </summary>
        public bool CanSelectContentAtIndex(int index) =>
            ContentLevelNavigator.CurrentContentLevel.IsContentsLoadable()
            && ContentLevelNavigator.CurrentContentLevel.IsContentsSelectable()
            && ContentLevelNavigator.CurrentContentLevel.AsLoadable().IsContentsLoaded
            && ContentLevelNavigator.CurrentContentLevel.AsSelectable().SelectedContent != ContentLevelNavigator.CurrentContentLevel.AvailableContents[index];

        /// <summary>
        /// Only gradable contents can count as improper; any non-gradable content returns false.
        /// </summary>
        public bool IsContentAtIndexImproperGrade(int index) =>
            ContentLevelNavigator.CurrentContentLevel.AvailableContents[index].IsGradable
            && !ContentLevelNavigator.CurrentContentLevel.AvailableContents[index].AsContentGradable().IsProperGrade;

        public bool CanSelectContentLevelAtIndex(int index) => ContentLevelNavigator.CanSelectIndex(index);

        public bool CanSelectNextContentLevel => ContentLevelNavigator.CanSelectNextContentLevel;

        public bool CanSelectPrevContentLevel => ContentLevelNavigator.CanSelectPrevContentLevel;

        public IReadOnlyList<ContentLevel.ContentLevel> ContentLevels => ContentLevelNavigator.ContentLevels;

        /// <summary>
        /// True when this level has a selection whose children either cannot be loaded at all or
        /// are already loaded. In both cases LoadChildrenContentsToNextContentLevel may proceed.
        /// </summary>
        public bool IsCurrentSelectedContentChildrenLoaded => IsCurrentLevelContentSelected
            && (!SelectedContent.IsContentChildrenLoadable()
                || (SelectedContent.IsContentChildrenLoadable() && SelectedContent.AsContentChildrenLoadable().IsChildrenLoaded)
            );

        /// <summary>
        /// Detects the case SkipUnAvailableContentLevel handles. A next level exists but offers no
        /// contents, and the navigator still reports an available level beyond it.
        /// </summary>
        public bool IsNextContentLevelUnAvailable =>
            ContentLevelNavigator.HasNextContentLevel
            && !ContentLevelNavigator.NextContentLevel.IsContentsAvailable 
            && ContentLevelNavigator.HasNextAvailableContentLevel;

        public bool IsDoingChapter(ChapterIdentity chapterId) => DoingChapters.IsDoingChapter(chapterId);

        /// <summary>
        /// The cast runs only after the type check passes. Only unfinished chapters are compared
        /// against the doing list.
        /// </summary>
        public bool IsDoingAllCurrentChapters =>
            CurrentContentLevel is ChapterGroupContentLevel
            && DoingChapters.IsDoingChapters(((ChapterGroupContentLevel) CurrentContentLevel).UnFinishedChapterIdentities);

        public bool IsAllCurrentChaptersFinished =>
            CurrentContentLevel is ChapterGroupContentLevel chapterGroupContentLevel
            && chapterGroupContentLevel.IsAllChaptersFinished;
            
        public IReadOnlyList<DoingChapter> SelectedDoingChapters => DoingChapters.SelectedDoingChapters;
        public IReadOnlyList<int> SelectedDoingChapterIds => DoingChapters.SelectedDoingChapterIds;
        public bool HasDoingChapters => DoingChapters.HasDoingChapters;
        public bool HasDoingChaptersOrChanges => DoingChapters.HasDoingChaptersOrChanges;
        public bool HasDoingChapterChanges => DoingChapters.HasDoingChapterChanges;
        public bool CanViewDoingChapters => DoingChapters.CanViewDoingChapters;
        public bool CanHideDoingChapters => DoingChapters.CanHideDoingChapters;
        public bool IsViewingDoingChapters => DoingChapters.IsViewingDoingChapters;
        public int DoingChaptersCount => DoingChapters.DoingChaptersCount;
        /// <summary>
        /// Replaced with new instances rather than mutated; see
        /// SetPreferenceDoNotShowImproperGradeTip.
        /// </summary>
        public ContentChoosePreferences Preferences { get; private set; }
        
        /// <summary>
        /// Reassigned by every level-selection method, because the navigator returns a new
        /// navigator for each move.
        /// </summary>
        private ContentLevelNavigator ContentLevelNavigator { get; set; }
        /// <summary>
        /// The array order defines the level order the navigator walks. The initializer runs before
        /// the constructor body, which builds the navigator from it.
        /// </summary>
        private IReadOnlyList<ContentLevel.ContentLevel> AllContentLevels { get; } = new ContentLevel.ContentLevel[]
        {
            PublisherContentLevel.Create(),
            SubjectContentLevel.Create(),
            YearContentLevel.Create(),
            VolumeContentLevel.Create(),
            ChapterGroupContentLevel.Create(),
        };
        
        private IReadOnlyList<Publisher> Publishers { get; set; }

        private DoingChapters.DoingChapters DoingChapters { get; set; }
        
        /// <summary>
        /// Stays null until LoadPublishersFromContentsResponse runs. That method must therefore
        /// come before LoadChildrenContentsFromContentsResponse, which passes this value on.
        /// </summary>
        private OwnBookContents.OwnBookContents OwnBookContents { get; set; }
        private bool IsCurrentLevelContentSelected => CurrentContentLevel.IsContentsSelectable() && CurrentContentLevel.AsSelectable().IsContentSelected;

        /// <summary>
        /// Allowed only while the publisher level is current. The response is cast to
        /// PublishersResponse, so any other response type throws InvalidCastException. Ownership
        /// data is built first because publisher creation consults it. Then the level is filled and
        /// ContentsLoaded is raised.
        /// </summary>
        public void LoadPublishersFromContentsResponse(APIContents.ContentsResponse contentsResponse, APIContents.OwnBookContentsResponse ownBookContentsResponse)
        {
            Contracts.Require(CurrentContentLevel is PublisherContentLevel, "Current content level should be publisher content level");
            var publishersResponse = (APIContents.PublishersResponse) contentsResponse;
            OwnBookContents = Models.Contents.OwnBookContents.OwnBookContents.FromOwnBookContentsResponse(ownBookContentsResponse);
            Publishers = Publisher.FromPublishersResponse(publishersResponse, OwnBookContents);
            LoadContentLevelContents(CurrentContentLevel, Publishers);
            AddDomainEvent(new ContentsLoaded(CurrentContentLevel));
        }

        /// <summary>
        /// Replaces the whole doing-chapters state and raises no event.
        /// </summary>
        public void LoadDoingChaptersFromDoingChaptersResponse(APIContents.DoingSectionsResponse doingSectionsResponse)
        {
            DoingChapters = Models.Contents.DoingChapters.DoingChapters.FromDoingChaptersResponse(doingSectionsResponse);
        }

        /// <summary>
        /// If this level already had a selection, every level below it is emptied first, so
        /// children of the old choice cannot remain visible under the new one. The clearing happens
        /// before the selectable check.
        /// </summary>
        public void SelectContentAtIndex(int index)
        {
            if (IsCurrentLevelContentSelected)
            {
                ClearOldSelectedContentLevelContents(ContentLevelNavigator.BelowContentLevels);
            }

            Contracts.Require(CurrentContentLevel.IsContentsSelectable(), "Current content level should be selectable");
            CurrentContentLevel.AsSelectable().SelectContentAtIndex(index);
        }

        /// <summary>
        /// Children can be loaded once per selected content. Ownership data is passed in so the
        /// loaded children can reflect owned books.
        /// </summary>
        public void LoadChildrenContentsFromContentsResponse(APIContents.ContentsResponse contentsResponse)
        {
            Contracts.Require(IsCurrentLevelContentSelected, "Content should be selected before loading children");
            Contracts.Require(SelectedContent.IsContentChildrenLoadable(), "Selected content should be children loadable");

            var contentChildrenLoader = SelectedContent.AsContentChildrenLoadable();
            Contracts.Require(!contentChildrenLoader.IsChildrenLoaded, "Children should not be loaded");

            contentChildrenLoader.LoadChildrenFromContentsResponse(contentsResponse, OwnBookContents);
        }

        /// <summary>
        /// Fills the next level with the selected content's children but does not move to it.
        /// Navigation is a separate call to SelectNextContentLevel.
        /// </summary>
        public void LoadChildrenContentsToNextContentLevel()
        {
            Contracts.Require(IsCurrentSelectedContentChildrenLoaded, "Children should be loaded");
            Contracts.Require(SelectedContent.IsContentWithChildren(), "Selected content should have children");
            var contentWithChildren = SelectedContent.AsContentWithChildren();
            Contracts.Require(ContentLevelNavigator.HasNextContentLevel, "Content level should have next content level");
            
            LoadContentLevelContents(NextContentLevel, contentWithChildren.Children);
            AddDomainEvent(new ContentsLoaded(NextContentLevel));
        }

        /// <summary>
        /// Auto-selects index 0 of the empty-looking next level and loads that entry's children
        /// directly into the next available level. Unlike the other loaders, this method raises no
        /// ContentsLoaded event.
        /// </summary>
        public void SkipUnAvailableContentLevel()
        {
            Contracts.Require(IsNextContentLevelUnAvailable, "Current content level should be unavailable");
            Contracts.Require(IsCurrentSelectedContentChildrenLoaded, "Children should be loaded");
            NextContentLevel.AsSelectable().SelectContentAtIndex(0);
            var nextSelectedContent = NextContentLevel.AsSelectable().SelectedContent;
            Contracts.Require(nextSelectedContent.IsContentWithChildren(), "Selected content should have children");
            var contentWithChildren = nextSelectedContent.AsContentWithChildren();
            Contracts.Require(ContentLevelNavigator.HasNextAvailableContentLevel, "Content level should have next available content level");
            
            LoadContentLevelContents(NextAvailableContentLevel, contentWithChildren.Children);
        }

        /// <summary>
        /// The event carries the level that is current after the new navigator is assigned.
        /// </summary>
        public void SelectContentLevelAtIndex(int index)
        {
            ContentLevelNavigator = ContentLevelNavigator.SelectContentLevelAtIndex(index);
            AddDomainEvent(new ContentLevelSelected(ContentLevelNavigator.CurrentContentLevel));
        }

        public void SelectNextContentLevel()
        {
            ContentLevelNavigator = ContentLevelNavigator.SelectNextContentLevel();
            AddDomainEvent(new ContentLevelSelected(ContentLevelNavigator.CurrentContentLevel));
        }

        public void SelectPrevContentLevel()
        {
            ContentLevelNavigator = ContentLevelNavigator.SelectPrevContentLevel();
            AddDomainEvent(new ContentLevelSelected(ContentLevelNavigator.CurrentContentLevel));
        }

        /// <summary>
        /// The added count is read before the change so that DoingChaptersChanged can compare it
        /// with the new state.
        /// </summary>
        public void AddChapterToDoingChapters(ChapterIdentity chapterId)
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var previousDoingChaptersAddedCount = DoingChapters.DoingChaptersAddedCount;
            
            var chapter = ((ChapterGroupContentLevel) CurrentContentLevel).GetChapter(chapterId);
            DoingChapters.AddChapter(chapter);
            
            AddDomainEvent(new DoingChaptersChanged(DoingChapters, previousDoingChaptersAddedCount));
        }

        /// <summary>
        /// Unlike adding, removal has no level precondition, so it works from any level.
        /// </summary>
        public void RemoveChapterFromDoingChapters(ChapterIdentity chapterId)
        {
            var previousDoingChaptersAddedCount = DoingChapters.DoingChaptersAddedCount;
            
            DoingChapters.RemoveChapter(chapterId);
            
            AddDomainEvent(new DoingChaptersChanged(DoingChapters, previousDoingChaptersAddedCount));
        }

        /// <summary>
        /// Adds only the group's unfinished chapters, matching IsDoingAllCurrentChapters.
        /// </summary>
        public void AddCurrentChaptersToDoingChapters()
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var previousDoingChaptersAddedCount = DoingChapters.DoingChaptersAddedCount;
            
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            
            DoingChapters.AddAllChapters(chapterGroupContentLevel.UnFinishedChapters);
            
            AddDomainEvent(new DoingChaptersChanged(DoingChapters, previousDoingChaptersAddedCount));
        }

        /// <summary>
        /// Removes by every chapter identity in the group, including finished ones, whereas adding
        /// used only unfinished chapters.
        /// </summary>
        public void RemoveCurrentChaptersFromDoingChapters()
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var previousDoingChaptersAddedCount = DoingChapters.DoingChaptersAddedCount;
            
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            
            DoingChapters.RemoveAllChapters(chapterGroupContentLevel.ChapterIdentities);
            
            AddDomainEvent(new DoingChaptersChanged(DoingChapters, previousDoingChaptersAddedCount));
        }
        
        /// <summary>
        /// Each of the four search methods requires the chapter group level. After the searcher
        /// changes, each raises SearchChaptersChanged with the level's current Chapters list.
        /// </summary>
        public void ActivateSearchForChapters()
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            chapterGroupContentLevel.ActivateChapterSearcher();
            
            AddDomainEvent(new SearchChaptersChanged(chapterGroupContentLevel.Chapters));
        }

        public void DeActivateSearchForChapters()
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            chapterGroupContentLevel.DeActivateChapterSearcher();
            
            AddDomainEvent(new SearchChaptersChanged(chapterGroupContentLevel.Chapters));
        }

        public void SearchForChapters(string keyword)
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            chapterGroupContentLevel.SearchChapters(keyword);
            
            AddDomainEvent(new SearchChaptersChanged(chapterGroupContentLevel.Chapters));
        }

        public void CancelSearchForChapters()
        {
            Contracts.Require(CurrentContentLevel is ChapterGroupContentLevel, "Current content level should be chapter group content level before adding chapter");
            var chapterGroupContentLevel = (ChapterGroupContentLevel) CurrentContentLevel;
            chapterGroupContentLevel.CancelSearch();
            
            AddDomainEvent(new SearchChaptersChanged(chapterGroupContentLevel.Chapters));
        }
        
        /// <summary>
        /// Viewing and hiding both raise the same event, which carries the updated doing-chapters
        /// state.
        /// </summary>
        public void ViewDoingChapters()
        {
            DoingChapters.ViewDoingChapters();
            AddDomainEvent(new DoingChaptersViewingChanged(DoingChapters));
        }

        public void HideDoingChapters()
        {
            DoingChapters.HideDoingChapters();
            AddDomainEvent(new DoingChaptersViewingChanged(DoingChapters));
        }

        /// <summary>
        /// Null is rejected here, although the constructor and Create accept whatever they are
        /// given.
        /// </summary>
        public void LoadPreferences(ContentChoosePreferences contentChoosePreferences)
        {
            Contracts.Require(contentChoosePreferences != null, "Content choose preferences cannot be null");
            Preferences = contentChoosePreferences;
        }

        /// <summary>
        /// Preferences must already be non-null. The old instance is replaced by a new one with the
        /// tip turned off.
        /// </summary>
        public void SetPreferenceDoNotShowImproperGradeTip()
        {
            Preferences = Preferences.DoNotShowImproperGradeTip();
        }

        /// <summary>
        /// Shared by publisher loading, child loading and skipping, so all three enforce the
        /// loadable check in one place.
        /// </summary>
        private void LoadContentLevelContents(ContentLevel.ContentLevel contentLevel, IReadOnlyList<Content.Content> contents)
        {
            Contracts.Require(contentLevel.IsContentsLoadable(), "Content level should be loadable");
            contentLevel.AsLoadable().LoadContents(contents);
        }

        /// <summary>
        /// Non-loadable levels are left untouched.
        /// </summary>
        private static void ClearOldSelectedContentLevelContents(IReadOnlyList<ContentLevel.ContentLevel> contentLevels)
        {
            foreach (var contentLevel in contentLevels)
            {
                if (contentLevel.IsContentsLoadable())
                {
                    contentLevel.AsLoadable().ClearContents();
                }
            }
        }

        /// <summary>
        /// Starts at the navigator's initial level with no publishers and empty doing chapters.
        /// OwnBookContents stays null until publishers are loaded.
        /// </summary>
        private ContentChoose(ContentChoosePreferences contentChoosePreferences) : base(ContentChooseIdentity.Create())
        {
            ContentLevelNavigator = ContentLevelNavigator.FromContentLevels(AllContentLevels);
            Publishers = new Publisher[] { };
            DoingChapters = Models.Contents.DoingChapters.DoingChapters.Empty;
            Preferences = contentChoosePreferences;
        }

        public static ContentChoose Create(ContentChoosePreferences contentChoosePreferences)
        {
            return new ContentChoose(contentChoosePreferences);
        }
    }
}
