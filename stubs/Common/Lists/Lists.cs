// Stand-in for the maker's list, connector and SQL-generation libraries (PlantAnApp.Lists, .Connectors.Specs, .AI):
// the services and definition types the container registers; src calls none of their members.
using PlantAnApp.Specs;

namespace PlantAnApp.Lists.Services
{
    /// <summary>The lists service the container holds as a host singleton.</summary>
    public interface IListService
    {
    }

    public class ListService : IListService
    {
    }
}

namespace PlantAnApp.Lists.Specs
{
    /// <summary>A list source read from the Common config folder.</summary>
    public class ListSourceSpec : ISpec
    {
        public string Id { get; set; }
        public string TypeStr { get; set; }
    }
}

namespace PlantAnApp.Connectors.Specs
{
    /// <summary>A connector type read from the Common config folder.</summary>
    public class ConnectorTypeDefinition : ISpec
    {
        public string Id { get; set; }
        public string TypeStr { get; set; }
    }
}

namespace PlantAnApp.AI.Services
{
    /// <summary>The SQL generation service the container holds as a host singleton.</summary>
    public interface IGenerateSqlService
    {
    }

    public class GenerateSqlService : IGenerateSqlService
    {
    }
}
