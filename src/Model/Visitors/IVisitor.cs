/*
 * Visitor contracts: a generic visitor gets paired Visit and Exit calls for any visitable element,
 * while the single-type visitors handle only visiting or only exiting.
 */
namespace SelteRo.Common2.Model.Visitors
{
    /// <summary>
    /// An element a visitor can visit.
    /// </summary>
    public interface IVisitable
    {
    }

    public interface IVisitor
    {
        void Visit<TElement>(TElement element) where TElement : IVisitable;
        void Exit<TElement>(TElement element) where TElement : IVisitable;
    }

    public interface IVisitor<in T>
    {
        void Visit(T element);
    }

    public interface IExitOnlyVisitor<in T>
    {
        void Exit(T element);
    }
}
