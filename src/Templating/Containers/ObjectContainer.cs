using System.Collections.Generic;
using System.Linq;
using SelteRo.Common2.Model;

namespace SelteRo.Common2.Templating.Containers
{
    /// <summary>
    ///     Wraps the render contents within the current instance
    /// </summary>
    public class ObjectContainer : IInMemoryRenderContainer
    {
        private string                                            contents;

        public void Include(ClientInclude include)
        {
            this.Includes.Add(include);
        }

        /// <summary>
        ///     Render contents wrapping them within the current instance
        /// </summary>
        /// <param name="contents"></param>
        public void Render(string contents)
        {
            // Appends, so multiple renders concatenate; before any render or Clear the contents
            // are null.
            this.contents += contents;
        }

        /// <summary>
        ///     Clears all the rendered contents
        /// </summary>
        public void Clear()
        {
            this.contents = "";
        }

        /// <summary>
        ///     Retrieves the rendered contents
        /// </summary>
        /// <returns></returns>
        public string GetContents()
        {
            return this.contents;
        }

        private IList<ClientInclude> Includes { get; set; } = new List<ClientInclude>();

        public List<ClientInclude> GetClientIncludes()
        {
            // Returns a copy so callers cannot change the stored list.
            return this.Includes.ToList();
        }
    }
}
