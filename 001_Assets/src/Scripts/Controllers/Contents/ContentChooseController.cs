/*
 * Builds and updates the content choice the user works through: publishers, then subjects, then
 * book volumes, then sections, plus the chosen doing chapters. Each method loads the ContentChoose
 * from the repository, fills it from API responses and saves it back, so the repository holds the
 * state between calls.
 */
using System.Linq;
using Models.Contents;
using Models.Contents.Content;
using UniRx.Async;

namespace Controllers.Contents
{
    /// Loads the content tree and the doing chapters through APIContents into the ContentChoose of the repository.
    public class ContentChooseController
    {
        /// <summary>
        /// Holds the ContentChoose between calls; each method reads it, changes it and saves it
        /// back.
        /// </summary>
        private readonly ContentChooseRepository _contentChooseRepository = new ContentChooseRepository();

        private static RequestManager RequestManager => Singleton<RequestManager>.Instance;

        /// <summary>
        /// Starts from the saved preferences, awaits the three requests one after another, loads
        /// doing chapters before publishers, and saves the result.
        /// </summary>
        public async UniTask NewContentChoose()
        {
            var contentChoose = ContentChoose.Create(_contentChooseRepository.GetContentChoosePreferences());
            var publishers = await RequestManager.DoQueryAsync(APIContents.Publishers());
            var ownBookContents = await RequestManager.DoQueryAsync(APIContents.OwnBookContents());
            var doingSections = await RequestManager.DoQueryAsync(APIContents.DoingSections());

            contentChoose.LoadDoingChaptersFromDoingChaptersResponse(
                new APIContents.DoingSectionsResponse(doingSections.GetListJsonData()));
            contentChoose.LoadPublishersFromContentsResponse(
                new APIContents.PublishersResponse(publishers.GetListJsonData()),
                new APIContents.OwnBookContentsResponse(ownBookContents.GetListJsonData()));
            _contentChooseRepository.SaveContentChoose(contentChoose);
        }

        /// <summary>
        /// Children are requested only the first time a content is selected and are then kept in
        /// the ContentChoose. They must be loaded before they can move to the next level.
        /// </summary>
        public async UniTask SelectContentAtIndex(int index)
        {
            var contentChoose = _contentChooseRepository.GetContentChoose();
            contentChoose.SelectContentAtIndex(index);

            if (!contentChoose.IsCurrentSelectedContentChildrenLoaded)
            {
                contentChoose.LoadChildrenContentsFromContentsResponse(await RequestChildren(contentChoose.SelectedContent));
            }
            contentChoose.LoadChildrenContentsToNextContentLevel();

            // An unavailable next level is passed over, so the user is not asked to choose at an
            // unavailable level.
            if (contentChoose.IsNextContentLevelUnAvailable)
            {
                contentChoose.SkipUnAvailableContentLevel();
            }
            _contentChooseRepository.SaveContentChoose(contentChoose);
        }

        /// <summary>
        /// Sends the selected chapter ids, then reloads the doing sections from the server, so the
        /// saved state shows the server's result.
        /// </summary>
        public async UniTask UpdateDoingChapters()
        {
            var contentChoose = _contentChooseRepository.GetContentChoose();
            await RequestManager.DoQueryAsync(APIContents.UpdateDoingSection(contentChoose.SelectedDoingChapterIds.ToList()));
            var doingSections = await RequestManager.DoQueryAsync(APIContents.DoingSections());

            contentChoose.LoadDoingChaptersFromDoingChaptersResponse(
                new APIContents.DoingSectionsResponse(doingSections.GetListJsonData()));
            _contentChooseRepository.SaveContentChoose(contentChoose);
        }

        /// <summary>
        /// A publisher's children are subjects and a subject's are book volumes; any other content
        /// is asked for its sections.
        /// </summary>
        private static async UniTask<APIContents.ContentsResponse> RequestChildren(Content content)
        {
            var obfuscatedId = content.Id.ObfuscatedId;
            switch (content)
            {
                case Models.Contents.Content.Publisher.Publisher _:
                    return new APIContents.SubjectsResponse((await RequestManager.DoQueryAsync(APIContents.Subjects(obfuscatedId))).GetListJsonData());
                case Models.Contents.Content.Subject.Subject _:
                    return new APIContents.BookVolumesResponse((await RequestManager.DoQueryAsync(APIContents.BookVolumes(obfuscatedId))).GetListJsonData());
                default:
                    return new APIContents.SectionsResponse((await RequestManager.DoQueryAsync(APIContents.Sections(obfuscatedId))).GetListJsonData());
            }
        }
    }
}
