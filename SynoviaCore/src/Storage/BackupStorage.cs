/*
 * Keeps the list of backups in memory and mirrors it to an Akavache blob cache under one key. The
 * constructor loads the saved list synchronously. Each add, remove or clear takes a one-slot
 * semaphore, changes the SourceList, then rewrites the whole list and flushes, so the stored and
 * in-memory copies move together. Callers watch changes through the read-only Backups view.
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
using Synovia.MaintenanceTool.ViewModels;
using Newtonsoft.Json;

namespace Synovia.Core.Storage
{
	public class BackupStorage : IBackupStorage
	{
		private class Backup : IBackup
		{
			public string Name { get; }

			public DateTime Date { get; }

			public BackupData BackupData { get; }

			public string MajorVersion { get; }

			public int PowerSourceSize { get; }

			public Backup(string name, DateTime date, BackupData backupData, string majorVersion, int powerSourceSize)
			{
				Name = name;
				Date = date;
				BackupData = backupData;
				MajorVersion = majorVersion;
				PowerSourceSize = powerSourceSize;
			}
		}

		private IBlobCache BlobCache { get; }

		private const string AkavacheBackupsKey = "BackupsKey";

		private static readonly ILog Log = LogManager.GetLogger<BackupStorage>();

		public IObservableList<IBackup> Backups => backups.AsObservableList();
		private readonly SourceList<IBackup> backups = new SourceList<IBackup>();
		private readonly SemaphoreSlim backupsLock = new SemaphoreSlim(1);

		public BackupStorage(IBlobCache blobCache)
		{
			BlobCache = blobCache;

			try
			{
				// Wait() blocks the constructor until the cache answers; a KeyNotFoundException
				// means nothing was saved yet, so the list stays empty.
				backups.AddRange(BlobCache.GetObject<List<Backup>>(AkavacheBackupsKey).Wait());
			}
			catch (KeyNotFoundException)
			{
				Log.Debug("No existing backups found from memory.");
			}
		}

		public async Task<IBackup> AddBackupAsync(string name, BackupData data, string majorVersion, int powerSourceSize)
		{
			// The backup's date comes from the data's own metadata, not the current time.
			var backup = new Backup(name, data.meta.date, data, majorVersion, powerSourceSize);

			await backupsLock.WaitAsync();
			try
			{
				backups.Add(backup);
				await SaveBackups().ConfigureAwait(false);
			}
			finally
			{
				backupsLock.Release();
			}

			return backup;
		}

		public async Task<bool> RemoveBackupAsync(IBackup backup)
		{
			await backupsLock.WaitAsync();
			try
			{
				var didDelete = backups.Remove(backup);

				// The list is saved even when nothing was removed; the return value tells the
				// caller whether the backup was found.
				await SaveBackups().ConfigureAwait(false);

				return didDelete;
			}
			finally
			{
				backupsLock.Release();
			}
		}

		public async Task ClearBackups()
		{
			await backupsLock.WaitAsync();
			try
			{
				backups.Clear();
				await SaveBackups().ConfigureAwait(false);
			}
			finally
			{
				backupsLock.Release();
			}
		}

		private async Task SaveBackups()
		{
			await BlobCache.InsertObject(AkavacheBackupsKey, backups.Items.ToList());
			await BlobCache.Flush();
		}
	}
}
