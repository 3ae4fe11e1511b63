/*
 * Declares an empty options class with no members or behavior.
 */
namespace SelteRo.Common2.IoC
{
    public class AppContainerOptions
    {
    }
}
