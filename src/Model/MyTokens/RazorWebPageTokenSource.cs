/*
 * Concrete subclass with no members of its own; it makes the abstract base instantiable.
 */
#region using


#endregion

namespace SelteRo.Common2.Model.MyTokens
{
    public class RazorWebPageTokenSource : RazorTokenSourceBase
    {
    }
}
