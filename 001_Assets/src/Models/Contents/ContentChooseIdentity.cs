/*
 * Every identity made by Create carries the same constant id of 1, so all of them share one value.
 */
using Modules.Core.Domain.Entities;

namespace Models.Contents
{
    public class ContentChooseIdentity : Identity
    {
        private const int ContentChooseId = 1;

        private ContentChooseIdentity() : base(ContentChooseId)
        {
        }

        public static ContentChooseIdentity Create() => new ContentChooseIdentity();
    }
}
