/*
 * Every DoingChaptersIdentity carries the same fixed id, 1, so all DoingChapters instances share
 * one identity.
 */
using Modules.Core.Domain.Entities;

namespace Models.Contents.DoingChapters
{
    public class DoingChaptersIdentity : Identity
    {
        private DoingChaptersIdentity() : base(DoingChaptersId)
        {
        }

        private const int DoingChaptersId = 1;

        public static DoingChaptersIdentity Create()
        {
            return new DoingChaptersIdentity();
        }
    }
}
