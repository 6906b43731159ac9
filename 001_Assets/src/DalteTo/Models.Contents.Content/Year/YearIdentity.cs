/*
 * Identity for a Year. Create requires a positive year and uses it as the id, while NoYear uses id
 * 0, which IsNoYear checks for.
 */
namespace Models.Contents.Content.Year
{
    using Domain.Common;
    using Modules.Core.Domain.Entities;

    public class YearIdentity : ContentIdentity
    {
        private const long NoYearId = 0L;

        public bool IsNoYear => Id == NoYearId;

        private YearIdentity(long id) : base(id) {}

        public static YearIdentity Create(long year)
        {
            Contracts.Require(year > 0L, $"Year {year} should be greater than or equal to zero");
            return new YearIdentity(year);
        }

        public static YearIdentity NoYear => new YearIdentity(NoYearId);
    }
}
