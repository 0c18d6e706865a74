using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Default.Types
{
    public enum ConnectionStatus
    {
        Disconnected,
        LoggedIn2
    }

    /// <summary>
    /// What changed in the items that an ItemUpdated event carries.
    /// </summary>
    public enum ItemUpdatedType
    {
        Comment,
        BinaryFilePath,
        Known,
        Read
    }
}

namespace PELDEBEX.Client.Framework.Background.Types
{
    public enum RequestType
    {
        ItemDownload,
        EXPORT
    }

    /// <summary>
    /// One job for the background manager: fetch an item's file for the list that owns it. The manager fetches
    /// alike for every request type; the owner and the item's new state travel for the caller's sake.
    /// </summary>
    public class RequestInfo
    {
        public RequestInfo(object owner, RequestType type, ItemType itemType, System.Guid itemId, ItemNew itemNew, BaseArgs args)
        {
            ItemType = itemType;
            ItemId = itemId;
            Args = args;
        }

        public ItemType ItemType { get; }
        public System.Guid ItemId { get; }
        public BaseArgs Args { get; }
    }
}

namespace PELDEBEX.Client.Framework.Main.NewItemPanel
{
    public enum TabPage
    {
        ScanPreview
    }
}

namespace PELDEBEX.Client.Framework.DragDrop
{
    public enum DragDropAction
    {
        Copy
    }

    /// <summary>
    /// The items of a drag out of a list, as they travel in a DataObject.
    /// </summary>
    public class DragItem<T>
    {
        public DragItem(T[] items, object source, DragDropAction action, ItemType itemType)
        {
            Items = items;
            Source = source;
            Action = action;
            ItemType = itemType;
        }

        public T[] Items { get; }
        public object Source { get; }
        public DragDropAction Action { get; }
        public ItemType ItemType { get; }
    }
}
