/*
 * Type tests and casts that let callers ask whether a content level can load or select contents,
 * and then use it through that interface.
 */
namespace Models.Contents.ContentLevel
{
    public static class ContentLevelExtensions
    {
        public static bool IsContentsLoadable(this ContentLevel contentLevel) =>
            contentLevel is IContentsLoadable;

        public static bool IsContentsSelectable(this ContentLevel contentLevel) =>
            contentLevel is IContentsSelectable;

        /// <summary>
        /// This is a direct cast, so check IsContentsLoadable first: a level without the interface
        /// throws InvalidCastException here.
        /// </summary>
        public static IContentsLoadable AsLoadable(this ContentLevel contentLevel) =>
            (IContentsLoadable) contentLevel;

        public static IContentsSelectable AsSelectable(this ContentLevel contentLevel) =>
            (IContentsSelectable) contentLevel;
    }
}
