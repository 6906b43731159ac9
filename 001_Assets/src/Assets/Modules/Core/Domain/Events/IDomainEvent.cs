/*
 * A marker interface without members for events that aggregate roots collect.
 */
namespace Modules.Core.Domain.Events
{
    public interface IDomainEvent
    {
    }
}
