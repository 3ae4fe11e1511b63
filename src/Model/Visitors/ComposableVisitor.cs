using System.Collections.Generic;

namespace SelteRo.Common2.Model.Visitors
{
    /// <summary>
    /// Fans every Visit and Exit out to each contained visitor in insertion order. With no visitors
    /// added, both calls do nothing.
    /// </summary>
    public sealed class ComposableVisitor : IVisitor
    {
        private readonly List<IVisitor> visitors;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComposableVisitor"/> class.
        /// </summary>
        public ComposableVisitor()
        {
            this.visitors = new List<IVisitor>();
        }

        /// <summary>
        /// Adds the specified visitor to the list of visitors.
        /// </summary>
        /// <remarks>
        /// Visitors added through this method are invoked in the order of insertion.
        /// </remarks>
        /// <param name="visitor">The visitor.</param>
        public void Add(IVisitor visitor)
        {
            this.visitors.Add(visitor);
        }

        /// <summary>
        /// Visit method, calls the contained visitors
        /// in the order they were added
        /// </summary>
        /// <param name="element">The element.</param>
        void IVisitor.Visit<TElement>(TElement element)
        {
            // The list is enumerated directly, so adding a visitor from inside a visit makes the
            // List enumerator throw.
            foreach (IVisitor visitor in visitors)
            {
                visitor.Visit<TElement>(element);
            }
        }

        /// <summary>
        /// Exit method, calls the contained visitors
        /// in the order they were added.
        /// </summary>
        /// <param name="element">The element.</param>
        void IVisitor.Exit<TElement>(TElement element)
        {
            foreach (IVisitor visitor in visitors)
            {
                visitor.Exit<TElement>(element);
            }
        }
    }
}
