/*
 * Keeps values in DnnPersisentCacheItem records looked up by key, each stored serialized and then
 * encrypted. GetOrCreate reads the stored record first; on a miss it calls the factory and saves
 * the result. A missing record, an expired one or any read failure all count as a miss.
 */
using System;
using SelteRo.Common.Dnn.Jobs;
using PlantAnApp.Lib.Helpers.Json;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Restrictions;

namespace SelteRo.Common2.Services.Caching
{
	public class PersistentCacheService : IPersistentCacheService
	{
		public T GetOrCreate<T>(string cacheKey, DateTimeOffset? expirationDate, Func<T> getValue)
		{
			if (TryGetPersistedItem(cacheKey, out T item))
			{
				return item;
			}
			else
			{
				item = getValue();
				AddPersistCacheItem(cacheKey, item, expirationDate);

				return item;
			}
		}

		public void AddPersistCacheItem(string cacheKey, object item, DateTimeOffset? expirationDate)
		{
			// Without an expiration date the item lasts seven days from now; the value is
			// serialized here and encrypted just before saving.
			var persistedItem = new DnnPersisentCacheItem
			{
				Cachekey = cacheKey,
				CreatedOnDate = DateTimeOffset.Now,
				LastModifiedDate = DateTimeOffset.Now,
				ExpirationDate = expirationDate ?? DateTimeOffset.Now.AddDays(7),
				Value = item.SerializeObject()
			};

			var existingPersistedItem = DnnPersisentCacheItem.GetOneByProperty(
				null,
				new Eq(nameof(DnnPersisentCacheItem.Cachekey), cacheKey)
			);

			if (existingPersistedItem != null)
			{
				// Reusing the Id of the record found for this key is what links the save to that
				// record.
				persistedItem.Id = existingPersistedItem.Id;
			}

			persistedItem.EncryptValue();
			persistedItem.Save();
		}

		public bool TryGetPersistedItem<T>(string cacheKey, out T item)
		{
			try
			{
				var existingPersistedItem = DnnPersisentCacheItem.GetOneByProperty(
					null,
					new Eq(nameof(DnnPersisentCacheItem.Cachekey), cacheKey)
				);

				// An item whose expiration time is now or in the past counts as absent, although
				// its record is left in place.
				if (existingPersistedItem != null && DateTimeOffset.Now < existingPersistedItem.ExpirationDate)
				{
					existingPersistedItem.DecryptValue();
					try
					{
						item = existingPersistedItem.Value.DeserializeObject<T>();
					}
					catch
					{
						// If the first deserializer throws, a second one is tried; if that also
						// throws, the outer catch reports a miss.
						item = existingPersistedItem.Value.Deserialize<T>();
					}

					return true;
				}

				item = default(T);
				return false;
			}
			catch (Exception)
			{
				item = default(T);
				return false;
			}
		}

		public void DeletePersistedItem(string cacheKey)
		{
			var existingPersistedItem = DnnPersisentCacheItem.GetOneByProperty(
				null,
				new Eq(nameof(DnnPersisentCacheItem.Cachekey), cacheKey)
			);

			existingPersistedItem?.Delete();
		}
	}
}
