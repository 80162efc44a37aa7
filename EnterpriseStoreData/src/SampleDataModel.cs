/*
 * Holds the store's data as read-only groups and items. Every property is set once by a
 * constructor, and each item points to one group. A group's Items starts empty, and because it is
 * an ObservableCollection it notifies bound views of each item added or removed.
 */
using System.Collections.ObjectModel;

namespace Enterprise_Store.Data
{
    /// <summary>
    /// A group of applications in the store.
    /// </summary>
    public class SampleDataGroup
    {
        public SampleDataGroup(string uniqueId, string title, string subtitle, string imagePath, string description)
        {
            UniqueId = uniqueId;
            Title = title;
            Subtitle = subtitle;
            ImagePath = imagePath;
            Description = description;
        }

        public string UniqueId { get; }
        public string Title { get; }
        public string Subtitle { get; }
        public string ImagePath { get; }
        public string Description { get; }
        public ObservableCollection<SampleDataItem> Items { get; } = new ObservableCollection<SampleDataItem>();
    }

    /// <summary>
    /// An application in the store.
    /// </summary>
    public class SampleDataItem
    {
        public SampleDataItem(string uniqueId, string title, string shortDescription, string imagePath, string hyperLink, string storeId, SampleDataGroup group)
        {
            UniqueId = uniqueId;
            Title = title;
            ShortDescription = shortDescription;
            ImagePath = imagePath;
            HyperLink = hyperLink;
            StoreId = storeId;
            Group = group;
        }

        public string UniqueId { get; }
        public string Title { get; }
        public string ShortDescription { get; }
        public string ImagePath { get; }
        public string HyperLink { get; }
        public string StoreId { get; }
        /// <summary>
        /// This is set only from the argument: the constructor does not add the item to that
        /// group's Items, so the two links agree only if the caller adds it there as well.
        /// </summary>
        public SampleDataGroup Group { get; }
    }
}
