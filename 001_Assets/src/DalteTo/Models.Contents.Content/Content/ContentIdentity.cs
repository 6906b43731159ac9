/*
 * Abstract identity for content nodes, passing a long id through to the shared Identity base.
 */
namespace Models.Contents.Content
{
    using Modules.Core.Domain.Entities;
    using System;

    public abstract class ContentIdentity : Identity
    {
        public virtual string ObfuscatedId => throw new NotImplementedException();
        protected ContentIdentity(long id) : base(id) {}
    }
}
