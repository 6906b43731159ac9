/*
 * Tracks the set of chapters in progress as a baseline plus pending edits. DoingChapters keeps
 * three dictionaries keyed by chapter id: the baseline, newly added chapters outside it, and
 * baseline chapters marked removed. The selected set is baseline plus added minus removed.
 * AddChapter and RemoveChapter route each id to the right dictionary, their private helpers
 * enforce that state, and a viewing flag is switched off once nothing is left. DoingChapter is the
 * light entity each dictionary stores, built from a server response or from an unfinished chapter.
 */
using System.Collections.Generic;
using System.Linq;
using Domain.Common;
using Modules.Core.Domain.Entities;

namespace Models.Contents.DoingChapters
{
    public class DoingChapter : Entity
    {
        /// <summary>
        /// Hides the base Id with a typed view. The constructor accepts only a ChapterIdentity, so
        /// the cast holds.
        /// </summary>
        public new Content.Chapter.ChapterIdentity Id =>
            (Content.Chapter.ChapterIdentity) base.Id;

        public Content.ContentName Name { get; }

        /// <summary>
        /// Evaluated on each read, so it follows the current user and course settings rather than a
        /// stored result.
        /// </summary>
        public bool IsProperGrade =>
            _gradeChecker.IsProperGradeForUser(Grade);

        private Models.Contents.Grade.Grade Grade { get; }


        private readonly Models.Contents.Grade.GradeChecker _gradeChecker = new Models.Contents.Grade.GradeChecker();

        private DoingChapter(Content.Chapter.ChapterIdentity id, Content.ContentName contentName,
            Models.Contents.Grade.Grade grade) : base(id)
        {
            Name = contentName;
            Grade = grade;
        }

        public static DoingChapter FromDoingChapterResponse(APIContents.DoingSectionsResponse.DoingSectionResponse
            doingSectionResponse)
        {
            var id = Content.Chapter.ChapterIdentity.Create(doingSectionResponse.Id);
            var name = Content.ContentName.Create(doingSectionResponse.Name);
            var grade = Models.Contents.Grade.Grade.Create(doingSectionResponse.Grade);
            return new DoingChapter(id, name, grade);
        }

        public static DoingChapter FromChapter(Content.Chapter.Chapter chapter)
        {
            // Rejects chapters whose FinishRatio says finished, which is why AddChapter fails for
            // a finished chapter that is not in the baseline.
            Contracts.Require(chapter.FinishRatio.IsNotFinished, "Cannot create doing chapter that is already finished");
            return new DoingChapter(chapter.Id, chapter.Name, chapter.Grade);
        }
    }

    public class DoingChapters : Entity
    {
        /// <summary>
        /// Counts the selected set, so pending additions and removals are already included.
        /// </summary>
        public int DoingChaptersCount =>
            SelectedDoingChapters.Count;

        public int DoingChaptersAddedCount =>
            AddedChapters.Count;

        public bool HasDoingChapters =>
            DoingChaptersCount > 0;

        /// <summary>
        /// Restoring a removed chapter clears its removal rather than adding it, so removing and
        /// then re-adding a baseline chapter leaves no changes.
        /// </summary>
        public bool HasDoingChapterChanges =>
            AddedChapters.Count > 0 ||
            RemovedChapters.Count > 0;

        public bool HasDoingChaptersOrChanges =>
            HasDoingChapters ||
            HasDoingChapterChanges;

        /// <summary>
        /// After construction, only ViewDoingChapters, HideDoingChapters and the removal check
        /// change this flag.
        /// </summary>
        public bool IsViewingDoingChapters { get; private set; }

        public bool CanViewDoingChapters =>
            HasDoingChaptersOrChanges && !IsViewingDoingChapters;

        public bool CanHideDoingChapters =>
            HasDoingChaptersOrChanges && IsViewingDoingChapters;

        /// <summary>
        /// True for a baseline chapter not marked removed, or for a newly added one.
        /// </summary>
        public bool IsDoingChapter(Content.Chapter.ChapterIdentity chapterId) =>
            IsNotRemoved(chapterId) ||
            IsNewChapter(chapterId);

        /// <summary>
        /// An empty list gives false, not the vacuous true that All would give.
        /// </summary>
        public bool IsDoingChapters(IReadOnlyList<Content.Chapter.ChapterIdentity> chapterIds) =>
            chapterIds.Count > 0 &&
            chapterIds.All(IsDoingChapter);

        /// <summary>
        /// Example: baseline {1, 2}, then RemoveChapter(2), then AddChapter for chapter 3. This
        /// gives removed {2} and added {3}, so the result is [1, 3] and DoingChaptersAddedCount is
        /// 1.
        /// </summary>
        public IReadOnlyList<DoingChapter> SelectedDoingChapters => CurrentDoingChapters
            .Concat(AddedChapters)
            .Except(RemovedChapters)
            .ToArray();

        /// <summary>
        /// Converts each typed id to long and then narrows it to int.
        /// </summary>
        public IReadOnlyList<int> SelectedDoingChapterIds =>
            SelectedDoingChapters
                .Select(selectedDoingChapter => (int) (long) selectedDoingChapter.Id)
                .ToArray();

        private IReadOnlyList<DoingChapter> AddedChapters => _addedChapters.Values.ToArray();

        private IReadOnlyList<DoingChapter> RemovedChapters => _removedChapters.Values.ToArray();

        private IReadOnlyList<DoingChapter> CurrentDoingChapters => _doingChapters.Values.ToArray();

        /// <summary>
        /// Newly added chapters that are not in the baseline.
        /// </summary>
        private readonly Dictionary<Content.Chapter.ChapterIdentity, DoingChapter> _addedChapters =
            new Dictionary<Content.Chapter.ChapterIdentity, DoingChapter>();

        /// <summary>
        /// Baseline chapters marked for removal; each key is also a key of _doingChapters.
        /// </summary>
        private readonly Dictionary<Content.Chapter.ChapterIdentity, DoingChapter> _removedChapters =
            new Dictionary<Content.Chapter.ChapterIdentity, DoingChapter>();

        /// <summary>
        /// Baseline filled by the constructor and not changed afterwards.
        /// </summary>
        private readonly Dictionary<Content.Chapter.ChapterIdentity, DoingChapter> _doingChapters =
            new Dictionary<Content.Chapter.ChapterIdentity, DoingChapter>();

        /// <summary>
        /// Private; use Empty or FromDoingChaptersResponse, both of which start with viewing off.
        /// </summary>
        private DoingChapters(IReadOnlyList<DoingChapter> doingChapters, bool isViewingDoingChapters) :
            base(DoingChaptersIdentity.Create())
        {
            AddDoingChapters(doingChapters);
            IsViewingDoingChapters = isViewingDoingChapters;
        }

        private void AddDoingChapters(IReadOnlyList<DoingChapter> doingChapters)
        {
            _doingChapters.Clear();
            // Dictionary.Add throws ArgumentException if the list holds the same chapter id twice.
            foreach (var chapter in doingChapters) _doingChapters.Add(chapter.Id, chapter);
        }

        /// <summary>
        /// Baseline ids go to RestoreDoingChapter, which requires the chapter to be marked removed.
        /// Other ids go to AddNewChapter, which requires it not to be added already.
        /// </summary>
        public void AddChapter(Content.Chapter.Chapter chapter)
        {
            Contracts.Require(chapter != null, "Chapter cannot be null");
            var chapterId = chapter.Id;
            if (IsDoingChapterChapter(chapterId))
                RestoreDoingChapter(chapter);
            else
                AddNewChapter(chapter);
        }

        /// <summary>
        /// Baseline ids are marked removed, not deleted from the baseline. Other ids must be among
        /// the added chapters and are dropped from them. The viewing flag is then rechecked.
        /// </summary>
        public void RemoveChapter(Content.Chapter.ChapterIdentity chapterId)
        {
            Contracts.Require(chapterId != null, "Chapter id cannot be null");

            if (IsDoingChapterChapter(chapterId))
                RemoveDoingChapter(chapterId);
            else
                RemoveNewChapter(chapterId);

            CheckCancelViewingDoingChapters();
        }

        public void AddAllChapters(IReadOnlyList<Content.Chapter.Chapter> chapters)
        {
            // Skips chapters already counted as doing, so AddChapter's requirements hold. ToArray
            // fixes the list before the dictionaries change.
            foreach (var chapter in chapters.Where(chapter => !IsDoingChapter(chapter.Id)).ToArray())
                AddChapter(chapter);
        }

        public void RemoveAllChapters(IReadOnlyList<Content.Chapter.ChapterIdentity> chapterIds)
        {
            // Only ids currently counted as doing are removed, which keeps RemoveChapter's
            // requirements met.
            foreach (var chapterId in chapterIds.Where(IsDoingChapter).ToArray())
                RemoveChapter(chapterId);
        }

        public void ViewDoingChapters()
        {
            Contracts.Require(CanViewDoingChapters,
                "Cannot view doing chapters without doing chapters or already viewing");
            IsViewingDoingChapters = true;
        }

        public void HideDoingChapters()
        {
            Contracts.Require(CanHideDoingChapters,
                "Cannot hide doing chapters without doing chapters or already hidden");
            IsViewingDoingChapters = false;
        }

        private void AddNewChapter(Content.Chapter.Chapter chapter)
        {
            var chapterId = chapter.Id;
            Contracts.Require(!IsNewChapter(chapterId),
                $"Chapter {chapter.Id} has been added, cannot add twice");
            Contracts.Require(IsNotDoingChapter(chapterId),
                $"Chapter {chapter.Id} should not be in doing chapters before adding");
            _addedChapters.Add(chapterId, DoingChapter.FromChapter(chapter));
        }

        private void RemoveNewChapter(Content.Chapter.ChapterIdentity chapterId)
        {
            Contracts.Require(IsNewChapter(chapterId),
                $"Chapter {chapterId} should be added to new added chapters before removing");
            Contracts.Require(IsNotDoingChapter(chapterId),
                $"Chapter {chapterId} should not be in doing chapters before adding");
            _addedChapters.Remove(chapterId);
        }

        private void RestoreDoingChapter(Content.Chapter.Chapter chapter)
        {
            var chapterId = chapter.Id;
            Contracts.Require(IsRemovedChapter(chapterId),
                $"Chapter {chapter.Id} should be removed before restoration");
            Contracts.Require(IsDoingChapterChapter(chapterId),
                $"Chapter {chapter.Id} should contain in doing chapters for restoration");
            _removedChapters.Remove(chapterId);
        }

        private void RemoveDoingChapter(Content.Chapter.ChapterIdentity chapterId)
        {
            Contracts.Require(IsNotRemovedChapter(chapterId),
                $"Chapter {chapterId} should not be in removed chapters before removing");
            Contracts.Require(IsDoingChapterChapter(chapterId),
                $"Chapter {chapterId} should contain in doing chapters for removing");
            var doingChapter = _doingChapters[chapterId];
            // Stores the same instance held in the baseline, so Except in SelectedDoingChapters
            // can match it.
            _removedChapters.Add(chapterId, doingChapter);
        }

        /// <summary>
        /// Called after each removal: once nothing is selected and no edits are pending, viewing is
        /// switched off.
        /// </summary>
        private void CheckCancelViewingDoingChapters()
        {
            if (!HasDoingChaptersOrChanges)
                IsViewingDoingChapters = false;
        }

        private bool IsNotRemoved(Content.Chapter.ChapterIdentity chapterId) =>
            IsDoingChapterChapter(chapterId) &&
            IsNotRemovedChapter(chapterId);

        private bool IsNewChapter(Content.Chapter.ChapterIdentity chapterId) =>
            _addedChapters.ContainsKey(chapterId);

        private bool IsRemovedChapter(Content.Chapter.ChapterIdentity chapterId) =>
            _removedChapters.ContainsKey(chapterId);

        private bool IsDoingChapterChapter(Content.Chapter.ChapterIdentity chapterId) =>
            _doingChapters.ContainsKey(chapterId);

        private bool IsNotRemovedChapter(Content.Chapter.ChapterIdentity chapterId) =>
            !_removedChapters.ContainsKey(chapterId);

        private bool IsNotDoingChapter(Content.Chapter.ChapterIdentity chapterId) =>
            !_doingChapters.ContainsKey(chapterId);

        /// <summary>
        /// Builds a new instance on every access.
        /// </summary>
        public static DoingChapters Empty => new DoingChapters(new DoingChapter[0], false);

        public static DoingChapters FromDoingChaptersResponse(
            APIContents.DoingSectionsResponse doingSectionsResponse) =>
            new DoingChapters
            (
                doingSectionsResponse.DoingSections
                    .Select(DoingChapter.FromDoingChapterResponse)
                    .ToArray(),
                false
            );
    }
}
