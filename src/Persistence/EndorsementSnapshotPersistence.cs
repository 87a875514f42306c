/*
 * Saves a rated Quote as a JSON snapshot under a request id and reads it back by that id, with
 * deletion of expired rows left to the provider. The base is given a NullCacheProvider rather than
 * a cache from the caller. Reads still go through FromCache and ToCache, and both writes call
 * RemoveAll before reaching the provider.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Entities;
using System;
using System.Data;
using System.Text.Json;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
	public class EndorsementSnapshotPersistence : AbstractPersistence
	{
		private readonly EndorsementSnapshotProvider provider;

		public EndorsementSnapshotPersistence(EndorsementSnapshotProvider provider) : base(new NullCacheProvider())
		{
			this.provider = provider;
		}

		protected override string CacheRegion => nameof(EndorsementSnapshotPersistence);

		/// <summary>
		/// Stores a copy of a rated quote as JSON, keyed by its RequestId.
		/// </summary>
		public int InsertEndorsementSnapshot(string requestId, Quote quote)
		{
			RemoveAll();

			// The whole Quote is serialized with System.Text.Json default options, so only public
			// readable properties are written, and the read below must deserialize into the same
			// Quote type.
			string endorsmentJson = JsonSerializer.Serialize(quote);
			return this.provider.InsertEndorsementSnapshot(requestId, endorsmentJson);
		}

		/// <summary>
		/// Fetches the quote snapshot for a RequestId, or null when none exists.
		/// </summary>
		public EndorsementSnapshot SelectEndorsementSnapshotByRequestId(string requestId)
		{
			string cacheKey = $"{nameof(SelectEndorsementSnapshotByRequestId)}({requestId})";

			EndorsementSnapshot result = FromCache<EndorsementSnapshot>(cacheKey);
			if (result != null)
				return result;

			DataTable dataTable = this.provider.SelectEndorsementSnapshotByRequestId(requestId);
			if (dataTable.IsNullOrEmpty())
				return null;

			DataRow row = dataTable.Rows[0];
			// A missing or null JSON column, or an empty string, yields null, the same as no
			// matching row; none of these outcomes is cached.
			if (row.IsNullOrMissing("EndorsmentJson"))
				return null;

			string endorsmentJson = row.Field<string>("EndorsmentJson") ?? string.Empty;
			if (string.IsNullOrEmpty(endorsmentJson))
				return null;

			Quote quote = JsonSerializer.Deserialize<Quote>(endorsmentJson);

			result = new EndorsementSnapshot
			{
				RequestId = row.Field<string>("RequestId") ?? string.Empty,
				Quote = quote,
				DateAdded = row.Field<DateTimeOffset>("DateAdded"),
			};

			ToCache(cacheKey, result);

			return result;
		}

		/// <summary>
		/// Deletes expired snapshot rows.
		/// </summary>
		public int DeleteExpiredSnapshots()
		{
			RemoveAll();
			return this.provider.DeleteExpiredSnapshots();
		}
	}
}
