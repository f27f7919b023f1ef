// Stand-in for the namespace Enterprise.ObjectStore of an outside library (the store that holds message content for the engine).
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    /// <summary>Keeps content objects by id (a service: declared only).</summary>
    public interface IObjectStore
    {
        /// <summary>Opens an existing object.</summary>
        IStoreObject OpenObject(Guid id);

        /// <summary>Creates a new, empty object.</summary>
        IStoreObject CreateObject();
    }

    /// <summary>An open object of the store; disposing closes it.</summary>
    public interface IStoreObject : IDisposable
    {
        Guid Id { get; }

        Stream Stream { get; }
    }
}
