/*
 * Declares two read-write boolean flags, IsRethrow and IsShowTip, for implementers to carry.
 */
namespace Valderix.Exceptions
{
  public interface IPagamoTaskException
  {
    bool IsRethrow { get; set; }
    bool IsShowTip { get; set; }
  }
}
