// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), which no registry serves.
// It hands on to nothing: there is no Exchange server here, so every call that would reach one throws,
// and callers take the failure as they take any failed Exchange request (they catch Exception).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013
    }

    public enum WellKnownFolderName
    {
        Inbox
    }

    public enum LogicalOperator
    {
        And
    }

    public enum DeleteMode
    {
        SoftDelete
    }

    public enum ConflictResolutionMode
    {
        AutoResolve
    }

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password, string domain)
        {
        }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token)
        {
        }
    }

    /// <summary>
    /// Holds the settings callers give it; Autodiscover and every request throw.
    /// </summary>
    public class ExchangeService
    {
        public ExchangeService()
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public ExchangeCredentials Credentials { get; set; }

        public Uri Url { get; set; }

        public void AutodiscoverUrl(string emailAddress)
        {
            throw Unavailable("Autodiscover for " + emailAddress);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            throw Unavailable("FindItems");
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            throw Unavailable("FindItems");
        }

        internal static Exception Unavailable(string request)
        {
            return new NotSupportedException(request + " failed: Exchange Web Services are not available in this build (no EWS client library).");
        }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
        }
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
        }
    }

    public class Folder
    {
        public static Folder Bind(ExchangeService service, FolderId id)
        {
            throw ExchangeService.Unavailable("Folder.Bind");
        }
    }

    public class ItemView
    {
        public ItemView(int pageSize)
        {
        }

        public int Offset { get; set; }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem>
    {
        private readonly List<TItem> items = new List<TItem>();

        public bool MoreAvailable { get; private set; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class PropertyDefinitionBase
    {
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition()
        {
        }
    }

    public class PropertySet
    {
        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
        {
        }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition();
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition IsRead = new PropertyDefinition();
    }

    public abstract class SearchFilter
    {
        public sealed class IsEqualTo : SearchFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
            }
        }

        public sealed class SearchFilterCollection : SearchFilter
        {
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
            }
        }
    }
}
