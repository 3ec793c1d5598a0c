/*
 * Tracks feature orders and their remaining license counts, and saves the full list to an Akavache
 * blob cache after each change. Orders are added from feature lists, and installs use up licenses.
 * SingleFeatureInstalled finds the oldest order that holds a feature and passes it to
 * OrderFeaturesInstalled, which replaces or drops that order. A one-slot semaphore guards changes
 * to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Common.Logging;
using DynamicData;
using Synovia.Core.Features;
using Newtonsoft.Json;

namespace Synovia.Core.Storage
{
	public class OrderStorage : IOrderStorage
	{
		private class OrderFeature : IOrderFeature
		{
			public OrderFeature(uint featureId, int licenseCount)
			{
				FeatureId = featureId;
				LicenseCount = licenseCount;
			}

			public uint FeatureId { get; }

			public int LicenseCount { get; }
		}

		private class Order : IOrder
		{
			public Order(DateTime timestamp, IEnumerable<OrderFeature> features)
			{
				Features = features;
				Timestamp = timestamp;
			}
			public DateTime Timestamp { get; }

			public IEnumerable<IOrderFeature> Features { get; }
		}

		private IBlobCache BlobCache { get; }

		private const string AkavacheOrdersKey = "OrdersKey";

		public IObservableList<IOrder> Orders => orders.AsObservableList();
		private readonly SourceList<IOrder> orders = new SourceList<IOrder>();
		private readonly SemaphoreSlim ordersLock = new SemaphoreSlim(1);

		public OrderStorage(IBlobCache blobCache)
		{
			BlobCache = blobCache;

			try
			{
				orders.AddRange(BlobCache.GetObject<List<Order>>(AkavacheOrdersKey).Wait());
			}
			catch (KeyNotFoundException)
			{
			}
		}

		public async Task AddOrderAsync(IList<IFeature> features)
		{
			// A null or empty feature list creates no order; otherwise the features are copied, so
			// later changes to the IFeature objects don't alter the stored order.
			if (features != null && features.Any())
			{
				var order = new Order(DateTime.Now, new List<OrderFeature>(features.Select(x => new OrderFeature(x.FeatureId, x.LicenseCount))));

				await ordersLock.WaitAsync();
				orders.Add(order);
				await SaveOrders().ConfigureAwait(false);
				ordersLock.Release();
			}
		}

		public async Task OrderFeaturesInstalled(IOrder order, IEnumerable<uint> featureIds)
		{
			if (order != null)
			{
				await ordersLock.WaitAsync();
				orders.Remove(order);
				// add license count reduced by one to non-reduced features that have more
				// than one license in order and feature id is in current order
				if (order.Features.Where(x => featureIds.Contains(x.FeatureId)).All(x => x.LicenseCount > 1))
				{
					var reducedOrder = order.Features.Select(x => new OrderFeature(
						x.FeatureId,
						featureIds.Contains(x.FeatureId)
							? x.LicenseCount - 1
							: x.LicenseCount));
					var newOrder = new Order(order.Timestamp, reducedOrder.ToList());
					orders.Add(newOrder);
				}
				await SaveOrders().ConfigureAwait(false);
				ordersLock.Release();
			}
		}

		public async Task SingleFeatureInstalled(IFeature feature)
		{
			// The feature's requested count must not exceed its licenses summed over all orders;
			// for example, 2 needed against orders holding 1 and 3 passes.
			var availableFeatureCount = Orders.Items.SelectMany(x => x.Features).Where(x => x.FeatureId == feature.FeatureId).Sum(x => x.LicenseCount);
			if (feature.LicenseCount <= availableFeatureCount)
			{
				await ordersLock.WaitAsync();
				var oldestOrder = orders.Items.Where(x => x.Features.Any(f => f.FeatureId == feature.FeatureId)).OrderBy(x => x.Timestamp).FirstOrDefault();
				// The lock is released before OrderFeaturesInstalled because SemaphoreSlim isn't
				// reentrant and that method takes the same lock.
				ordersLock.Release();

				if (oldestOrder != null)
				{
					await OrderFeaturesInstalled(oldestOrder, new[] { feature.FeatureId }).ConfigureAwait(false);
				}
			}
		}

		public async Task ClearOrders()
		{
			await ordersLock.WaitAsync();
			orders.Clear();
			await SaveOrders().ConfigureAwait(false);
			ordersLock.Release();
		}

		private async Task SaveOrders()
		{
			await BlobCache.InsertObject(AkavacheOrdersKey, orders.Items.ToList());
			await BlobCache.Flush();
		}
	}
}
