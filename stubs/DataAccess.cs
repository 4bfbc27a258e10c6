// Stand-in for the maker's BrariVan.Core.DataAccess library: every session works on one
// in-process store of the objects saved by id; a read gives a copy of the stored object, and a
// stored object that is attached is saved only with the changes made after Attach.
namespace BrariVan.Core.DataAccess {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization.Formatters.Binary;

	using BrariVan.Core.Credential;

	public class DBSession : IDisposable {
		private static readonly Dictionary<Type, Dictionary<int, byte[]>> Store = new Dictionary<Type, Dictionary<int, byte[]>>();
		private static int _lastId;

		private Dictionary<object, byte[]> _changes = new Dictionary<object, byte[]>();

		public SecurityCredentials Credentials { get; set; }

		public static DBSession OpenNew(SecurityCredentials credentials) {
			DBSession session = new DBSession();
			session.Credentials = credentials;
			return session;
		}

		public DBSession Connect() {
			return this;
		}

		/// <summary>
		/// Tracks an object, new or stored, so that the next SaveChanges or CommitTransaction
		/// writes it as it is then; a stored one only if it has changed since Attach.
		/// </summary>
		public void Attach(object entity) {
			if(!_changes.ContainsKey(entity)) {
				_changes.Add(entity, Serialize(entity));
			}
		}

		private static byte[] Serialize(object entity) {
			MemoryStream data = new MemoryStream();
			new BinaryFormatter().Serialize(data, entity);
			return data.ToArray();
		}

		/// <summary>
		/// Gets a copy of the stored object of type T with the given id, or null.
		/// </summary>
		public T Get<T>(int id) where T : class {
			lock(Store) {
				Dictionary<int, byte[]> objects;
				byte[] data;
				if(!Store.TryGetValue(typeof(T), out objects) || !objects.TryGetValue(id, out data)) {
					return null;
				}
				return (T)new BinaryFormatter().Deserialize(new MemoryStream(data));
			}
		}

		/// <summary>
		/// Writes the tracked objects: a new one (id 0) gets the next id, a stored one replaces
		/// the object stored with its id.
		/// </summary>
		public void SaveChanges() {
			lock(Store) {
				foreach(KeyValuePair<object, byte[]> change in _changes) {
					object entity = change.Key;
					PropertyInfo idProperty = entity.GetType().GetProperty("Id");
					int id = (int)idProperty.GetValue(entity, null);
					if(id == 0) {
						id = ++_lastId;
						idProperty.SetValue(entity, id, null);
					}
					// A new object differs from its snapshot at least by its id.
					byte[] data = Serialize(entity);
					if(data.SequenceEqual(change.Value)) {
						continue;
					}
					if(!Store.ContainsKey(entity.GetType())) {
						Store[entity.GetType()] = new Dictionary<int, byte[]>();
					}
					Store[entity.GetType()][id] = data;
				}
				_changes.Clear();
			}
		}

		public void BeginTransaction() {
		}

		public void CommitTransaction() {
			SaveChanges();
		}

		public void RollbackTransaction() {
			_changes.Clear();
		}

		public void Close() {
			_changes.Clear();
		}

		public void Dispose() {
			Close();
		}
	}
}
