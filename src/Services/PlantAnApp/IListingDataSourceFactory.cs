/*
 * Declares one obsolete factory method whose parameter and result are typed object, so callers
 * must cast.
 */
using System;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IListingDataSourceFactory
	{
		[Obsolete("DO NOT USE. Use the `IDataSource ListingDataSourceFactoryExtensions.GetOrCreateDatasource(ComponentConfiguration config)` instead. If you do not have access to that class, then you should NOT use this.")]
		object GetOrCreate(object listingComponentConfiguration);
    }
}
