/*
 * Rendering target that accepts client includes and rendered text and can be cleared.
 */
using SelteRo.Common2.Model;

namespace SelteRo.Common2.Templating.Containers
{
    public interface IRenderContainer
    {
        void Include(ClientInclude include);
        void Render(string contents);
        void Clear();
    }
}
