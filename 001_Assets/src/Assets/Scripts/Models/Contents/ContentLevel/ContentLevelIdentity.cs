/*
 * Identity base class for content levels, built from a numeric id.
 */
using Modules.Core.Domain.Entities;

namespace Models.Contents.ContentLevel
{
    public abstract class ContentLevelIdentity : Identity
    {
        protected ContentLevelIdentity(long id) : base(id)
        {
        }
    }
}
