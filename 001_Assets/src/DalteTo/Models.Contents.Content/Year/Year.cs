/*
 * Builds Year nodes from a volumes response by grouping owned volumes by year number; each Year
 * has the given subject as its parent and Volume children built from its group.
 */
namespace Models.Contents.Content.Year
{
    using static APIContents;
    using Models.Contents.OwnBookContents;
    using Modules.Core.Domain.Entities;
    using System.Collections.Generic;
    using System.Linq;

    public class Year : ContentWithParentChildren<Subject.Subject, Volume.Volume>, IContentOptional
    {
        public new YearIdentity Id => (YearIdentity) base.Id;

        public bool IsAvailable => !Id.IsNoYear;

        private Year(YearIdentity id, ContentName name, Subject.Subject subject,
            IReadOnlyList<Volume.Volume> volumes) : base(id, name, subject, volumes) {}

        /// <summary>
        /// GroupBy keeps the order in which years first appear. Unowned volumes are dropped before
        /// grouping, so a year with no owned volumes yields no Year.
        /// </summary>
        public static Year[] FromVolumesResponse(BookVolumesResponse volumesResponse,
            Subject.Subject subject, OwnBookContents ownBookContents) =>
                volumesResponse
                    .AllBookVolumes
                    .Where(volumeResponse =>
                        ownBookContents.IsOwned(volumeResponse.OwnContentKey, volumesResponse.OwnContentKeys))
                    .GroupBy(volumeResponse => volumeResponse.Year,
                        (year, yearVolumesResponse) => Create(year, yearVolumesResponse.ToArray(), subject))
                    .ToArray();

        private static Year Create(int yearValue, IReadOnlyList<BookVolumesResponse.BookVolumeResponse> bookVolumeResponses,
            Subject.Subject subject)
        {
            // Non-positive values map to NoYear, so years 0 and -1 give two Year objects that
            // share that identity, named "0" and "-1".
            var year = yearValue > 0 ? YearIdentity.Create(yearValue) : YearIdentity.NoYear;
            var name = ContentName.Create(yearValue.ToString());

            // Each Volume needs its parent when it is built, so the Year starts with no children
            // and gets its volumes afterwards.
            var content = new Year(year, name, subject, new Volume.Volume[0]);
            var volumes = Volume.Volume.FromVolumesResponse(bookVolumeResponses, content);
            content.ContentChildren = volumes;

            return content;
        }
    }
}
