/*
 * The two ways of moving: walking or jumping.
 */
namespace PartnerAI
{
    public enum MoveType
    {
        Walk,
        Jump
    }
}
