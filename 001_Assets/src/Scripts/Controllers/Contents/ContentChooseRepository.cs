/*
 * Keeps one ContentChoose for the whole process. It is built from the saved preferences on first
 * read, and replaced on save, when its preferences are also written and its collected domain
 * events published.
 */
using Models.Contents;
using Models.Contents.Preferences;
using Modules.Core.Domain.Events;

namespace Controllers.Contents
{
    public class ContentChooseRepository
    {
        /// <summary>
        /// Static, so every repository instance shares the same cached object.
        /// </summary>
        private static ContentChoose _contentChoose;

        public ContentChoose GetContentChoose()
        {
            // Creates the object only on first read; later reads return the cached one or the one
            // last saved.
            return _contentChoose ?? (_contentChoose = ContentChoose.Create(GetContentChoosePreferences()));
        }

        /// Keeps the content choose, writes its preferences and publishes the domain events it collected.
        public void SaveContentChoose(ContentChoose contentChoose)
        {
            _contentChoose = contentChoose;
            contentChoose.Preferences.Save();
            foreach (var domainEvent in contentChoose.PullDomainEvents())
            {
                DomainEventHandler.Publish(domainEvent);
            }
        }

        public ContentChoosePreferences GetContentChoosePreferences()
        {
            return ContentChoosePreferences.Restore(
                PreferenceShowImproperGradeTip.Create(PreferenceShowImproperGradeTip.Default.SavedValue));
        }
    }
}
