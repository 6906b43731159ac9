/*
 * Null-object content for places where no real content applies. It has a private identity with id
 * 0 and an empty name, and Content.IsNone detects it by its type rather than by its id.
 */
namespace Models.Contents.Content
{
    using Modules.Core.Domain.Entities;

    public sealed class NoneContent : Content
    {
        private class NoneContentIdentity : ContentIdentity
        {
            private const int NoneContentId = 0;
            private NoneContentIdentity() : base(NoneContentId) {}

            public static NoneContentIdentity Create() => new NoneContentIdentity();
        }

        private NoneContent() : base(NoneContentIdentity.Create(), ContentName.Empty) {}

        public static NoneContent Create() => new NoneContent();
    }
}
