/*
 * Declares an internal StringConv class with no members. The unused-field warning CS0169 is
 * suppressed around it.
 */
namespace SharpZalvabexBase
{
#pragma warning disable CS0169
    internal class StringConv
    {
    }
#pragma warning restore
}
