/*
 * Plain data for a namespace: a numeric id, a name, a description and a global Guid.
 */
using System;

namespace SelteRo.Common2.Model.ElveZa
{
    public class PaaNamespace
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid GlobalId { get; set; }
    }
}
