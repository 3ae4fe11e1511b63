// Stand-in for the maker's action bases (SelteRo.Common.Actions): the description of an action type and
// the base of actions carried out in the browser.
namespace SelteRo.Common.Actions
{
    /// <summary>Describes an action type.</summary>
    public interface IActionInfoBase
    {
    }

    /// <summary>The base of an action type's description; T is the described type itself.</summary>
    public abstract class ActionInfoBase<T> : IActionInfoBase where T : IActionInfoBase
    {
    }

    /// <summary>The base of an action carried out by script in the browser.</summary>
    public abstract class JavascriptActionImplBase
    {
    }
}
