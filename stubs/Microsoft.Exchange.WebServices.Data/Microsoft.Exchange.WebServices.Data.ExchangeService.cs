// Stand-in for ExchangeService and the connection types of the EWS Managed API; requests run on the in-memory ExchangeStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>Receives the request and response traces of a service.</summary>
    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    /// <summary>Credentials the service signs in with.</summary>
    public class ExchangeCredentials
    {
        private ExchangeCredentials(NetworkCredential credential)
        {
            Credential = credential;
        }

        internal NetworkCredential Credential { get; }

        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return credentials == null ? null : new ExchangeCredentials(credentials);
        }
    }

    /// <summary>The user whose mailbox the service acts on.</summary>
    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; }

        public string Id { get; }

        public override string ToString()
        {
            return IdType + ":" + Id;
        }
    }

    /// <summary>
    /// Client of one Exchange server. Here the server is <see cref="ExchangeStore.Current"/> (taken when the
    /// service is created); the mailbox a request works on is the one named by <see cref="ImpersonatedUserId"/>
    /// (SMTP address or SID), else the one whose address is the credentials' user name.
    /// </summary>
    public sealed class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            _requestedServerVersion = requestedServerVersion;
            _timeZone = timeZone ?? TimeZoneInfo.Utc;
            _store = ExchangeStore.Current;
        }

        public TraceFlags TraceFlags { get; set; }

        public ITraceListener TraceListener { get; set; }

        public Uri Url { get; set; }

        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public bool TraceIsLimitedAndSimplified { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>Extra HTTP headers sent with each request.</summary>
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Finds the folders below <paramref name="parentFolderId"/> (every level), one page at a time.</summary>
        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return Execute("FindFolder " + parentFolderId + " offset " + view.Offset, context =>
            {
                var root = context.GetFolder(parentFolderId);
                var page = view.TakePage(root.GetDescendants(), out var moreAvailable);
                return new FindFoldersResults(page.Select(Folder.FromStore).ToList(), moreAvailable);
            });
        }

        /// <summary>Finds the items of a folder that match the filter, one page at a time.</summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ViewBase view)
        {
            return Execute("FindItem " + parentFolderId + " offset " + view.Offset, context =>
            {
                var folder = context.GetFolder(parentFolderId);
                var matching = folder.Items.Where(item => searchFilter == null || searchFilter.IsMatch(item)).ToList();
                var page = view.TakePage(matching, out var moreAvailable);
                var propertySet = view.PropertySet ?? PropertySet.FirstClassProperties;
                return new FindItemsResults<Item>(page.Select(item => Item.FromStore(this, item, propertySet, item.Id)).ToList(), moreAvailable);
            });
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ViewBase view)
        {
            return FindItems(parentFolderId, null, view);
        }

        /// <summary>Translates a public folder id between hex entry id and EWS id.</summary>
        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            var publicFolderId = id as AlternatePublicFolderId
                ?? throw new ArgumentException("Only public folder ids can be converted.", nameof(id));

            return Execute("ConvertId " + publicFolderId.FolderId + " to " + destinationFormat, context =>
            {
                var folder = context.Store.FindPublicFolder(publicFolderId.FolderId, publicFolderId.Format)
                    ?? throw RequestContext.NotFound("The specified folder id " + publicFolderId.FolderId + " was not found.");
                return new AlternatePublicFolderId(destinationFormat, destinationFormat == IdFormat.HexEntryId ? folder.HexEntryId : folder.Id);
            });
        }

        /// <summary>Runs one request on the store: traces it, fails it as the server would, and locks the store meanwhile.</summary>
        internal T Execute<T>(string request, Func<RequestContext, T> operation)
        {
            Trace("EwsRequest", request);
            try
            {
                if (_store.IsOffline)
                {
                    throw new ServiceRequestException("The request failed. Unable to connect to the remote server.",
                        new SocketException((int)SocketError.ConnectionRefused));
                }

                if (_requestedServerVersion > _store.ServerVersion)
                {
                    throw new ServiceVersionException("The server does not support the requested version " + _requestedServerVersion + ".");
                }

                T result;
                lock (_store.SyncRoot)
                {
                    result = operation(new RequestContext(_store, ResolveMailbox()));
                }

                Trace("EwsResponse", request + ": NoError");
                return result;
            }
            catch (Exception exception)
            {
                Trace("EwsResponse", request + ": " + exception.Message);
                throw;
            }
        }

        /// <summary>A UTC time of the store as the service's time zone shows it.</summary>
        internal DateTime ToServiceTime(DateTime utc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), _timeZone);
        }

        private StoreMailbox ResolveMailbox()
        {
            var userId = ImpersonatedUserId;
            if (userId == null)
            {
                var userName = Credentials?.Credential?.UserName;
                return string.IsNullOrEmpty(userName) ? null : _store.FindMailbox(userName);
            }

            if (!_store.IsImpersonationAllowed)
            {
                throw new ServiceResponseException(ServiceError.ErrorImpersonationDenied,
                    "The account does not have permission to impersonate the requested user.");
            }

            var mailbox = userId.IdType == ConnectingIdType.SID ? _store.FindMailboxBySid(userId.Id) : _store.FindMailbox(userId.Id);
            return mailbox ?? throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox,
                "The impersonated user " + userId + " has no mailbox associated with it.");
        }

        private void Trace(string traceType, string message)
        {
            if (TraceFlags == TraceFlags.All)
            {
                TraceListener?.Trace(traceType, message);
            }
        }

        private readonly ExchangeVersion _requestedServerVersion;
        private readonly TimeZoneInfo _timeZone;
        private readonly ExchangeStore _store;
    }

    /// <summary>What one request sees of the store: the store and the mailbox it acts for.</summary>
    internal sealed class RequestContext
    {
        internal RequestContext(ExchangeStore store, StoreMailbox mailbox)
        {
            Store = store;
            Mailbox = mailbox;
        }

        internal ExchangeStore Store { get; }

        internal StoreMailbox Mailbox { get; }

        internal StoreMailbox RequireMailbox()
        {
            return Mailbox ?? throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox,
                "The request names no user with a mailbox.");
        }

        /// <summary>A folder of the request's mailbox or a public folder.</summary>
        internal StoreFolder GetFolder(FolderId id)
        {
            var folder = Store.FindFolder(id?.UniqueId);
            return folder != null && CanAccess(folder.Mailbox)
                ? folder
                : throw NotFound("The specified folder " + id + " was not found in the store.");
        }

        /// <summary>An item of the request's mailbox or of a public folder.</summary>
        internal StoreItem GetItem(string id)
        {
            var item = Store.FindItem(id);
            return item != null && CanAccess(item.Folder.Mailbox)
                ? item
                : throw NotFound("The specified object " + id + " was not found in the store.");
        }

        internal static ServiceResponseException NotFound(string message)
        {
            return new ServiceResponseException(ServiceError.ErrorItemNotFound, message);
        }

        private bool CanAccess(StoreMailbox owner)
        {
            return owner == null || owner == Mailbox;
        }
    }
}
