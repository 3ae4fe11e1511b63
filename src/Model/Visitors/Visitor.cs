using System;
using System.Diagnostics;
using System.Reflection;

namespace SelteRo.Common2.Model.Visitors
{
    /// <summary>
    /// Adapts any object to IVisitor by dispatching only through the typed interfaces that object
    /// implements.
    /// </summary>
    public sealed class Visitor : IVisitor
    {
        private readonly object specificVisitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Visitor"/> class.
        /// </summary>
        /// <param name="specificVisitor">The specific visitor.</param>
        public Visitor(object specificVisitor)
        {
            this.specificVisitor = specificVisitor;
        }

        /// <summary>
        /// calls accept on the specific visitor, for specific visitable element
        /// </summary>
        /// <typeparam name="TElement">The type of the element.</typeparam>
        /// <param name="element">The element.</param>
        public void Visit<TElement>(TElement element) where TElement : IVisitable
        {
            // An object that does not implement IVisitor<TElement> is skipped silently. A matching
            // public Visit method alone is not enough.
            var visitor = specificVisitor as IVisitor<TElement>;
            visitor?.Visit(element);
        }

        /// <summary>
        /// calls exit on the specific visitor, for specific visitable element
        /// </summary>
        /// <typeparam name="TElement">The type of the element.</typeparam>
        /// <param name="element">The element.</param>
        public void Exit<TElement>(TElement element) where TElement : IVisitable
        {
            // Exits go through IExitOnlyVisitor<TElement>, a separate interface from
            // IVisitor<TElement>. The object must implement it to receive exits.
            var visitor = specificVisitor as IExitOnlyVisitor<TElement>;
            visitor?.Exit(element);
        }

        /// <summary>
        /// this is a sanity check to make sure all visitors are properly implemented
        /// </summary>
        [Conditional("DEBUG")]
        private void DetectUnsetInterface<TElement>(bool exit) where TElement : IVisitable
        {
            // Calls to this method are compiled out unless DEBUG is defined. It throws only when a
            // Visit or Exit(TElement) method exists without its interface, the case dispatch skips
            // silently.
            Type interfaceType = exit ? typeof(IExitOnlyVisitor<TElement>) : typeof(IVisitor<TElement>);
            Type actualType = this.specificVisitor.GetType();

            if (!interfaceType.IsAssignableFrom(actualType))
            {
                string methodName = exit ? "Exit" : "Visit";
                if (actualType.GetMethod(methodName, new Type[] { typeof(TElement) }) != null)
                {
                    throw new Exception("Visitor " + actualType.Name + " is improperly implemented. Method " +
                                        methodName + "(" + typeof(TElement).Name +
                                        " element) is declared but the interface " + interfaceType.Name + "<" +
                                        typeof(TElement).Name + "> is not declared.");
                }
            }
        }
    }
}
