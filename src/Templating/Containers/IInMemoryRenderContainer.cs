/*
 * Render container whose rendered text and collected client includes can be read back afterwards.
 */
using SelteRo.Common2.Model;
using System.Collections.Generic;

namespace SelteRo.Common2.Templating.Containers
{
    public interface IInMemoryRenderContainer : IRenderContainer
    {
        string GetContents();
        List<ClientInclude> GetClientIncludes();
    }

}
