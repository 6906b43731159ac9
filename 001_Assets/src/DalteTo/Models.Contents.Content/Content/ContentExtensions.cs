/*
 * Extension helpers that test a Content for a capability interface and cast it to that interface.
 * Each Is check pairs with an As cast, and IsContentChildrenLoadable covers an interface that has
 * no matching flag on Content.
 */
namespace Models.Contents.Content
{
    public static class ContentExtensions
    {
        public static bool IsContentWithChildren(this Content content) => content is IContentWithChildren;
        public static bool IsContentWithParent(this Content content) => content is IContentWithParent;
        public static bool IsContentChildrenLoadable(this Content content) => content is IContentChildrenLoadable;
        public static bool IsContentOptional(this Content content) => content is IContentOptional;
        public static bool IsContentGradable(this Content content) => content is IContentGradable;

        /// <summary>
        /// The As methods are direct casts, so calling one on content that lacks the interface
        /// throws InvalidCastException; check the matching Is method first.
        /// </summary>
        public static IContentWithChildren AsContentWithChildren(this Content content) =>
            (IContentWithChildren) content;

        public static IContentWithParent AsContentWithParent(this Content content) => (IContentWithParent) content;

        public static IContentChildrenLoadable AsContentChildrenLoadable(this Content content) =>
            (IContentChildrenLoadable) content;

        public static IContentOptional AsContentOptional(this Content content) => (IContentOptional) content;
        public static IContentGradable AsContentGradable(this Content content) => (IContentGradable) content;
    }
}
