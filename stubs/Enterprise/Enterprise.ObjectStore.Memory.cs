// Stand-in for the object store service of the namespace Enterprise.ObjectStore (kept in memory).
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Enterprise.ObjectStore
{
    /// <summary>
    /// An object store in memory. Every open handle of one object shares the object's one stream,
    /// so what one handle writes the others read; closing a handle keeps the object.
    /// </summary>
    public sealed class ObjectStore : IObjectStore
    {
        private readonly ConcurrentDictionary<Guid, KeptStream> _objects = new ConcurrentDictionary<Guid, KeptStream>();

        public IStoreObject OpenObject(Guid id)
        {
            if (!_objects.TryGetValue(id, out var stream))
            {
                throw new InvalidOperationException("The object store holds no object " + id + ".");
            }

            return new StoreObject(id, stream);
        }

        public IStoreObject CreateObject()
        {
            var id = Guid.NewGuid();
            var stream = new KeptStream();
            _objects[id] = stream;
            return new StoreObject(id, stream);
        }

        private sealed class StoreObject : IStoreObject
        {
            public StoreObject(Guid id, Stream stream)
            {
                Id = id;
                Stream = stream;
            }

            public Guid Id { get; }

            public Stream Stream { get; }

            /// <summary>Closes the handle only: the object and its content stay in the store.</summary>
            public void Dispose()
            {
            }
        }

        /// <summary>A memory stream that a caller's Dispose does not close, as the store owns it.</summary>
        private sealed class KeptStream : MemoryStream
        {
            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
