using System;
using System.Linq;
using System.Threading;
using Enterprise_Store.Data;

namespace Enterprise_Store.Example
{
    /// <summary>
    /// Does the host app's part: loads the store through SampleDataSource and prints what it read,
    /// from LocalState under the current directory or from the packaged Assets\StoreStructure.xml.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// loadData is async void: it reports its end to the SynchronizationContext current at its
        /// start.
        /// </summary>
        private sealed class LoadWatch : SynchronizationContext
        {
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public override void OperationCompleted()
            {
                Ended.Set();
            }
        }

        static void Main()
        {
            LoadWatch loadWatch = new LoadWatch();
            SynchronizationContext.SetSynchronizationContext(loadWatch);
            var groups = SampleDataSource.GetGroups("AllGroups");
            loadWatch.Ended.WaitOne();
            SynchronizationContext.SetSynchronizationContext(null);

            Console.WriteLine("Company: " + SampleDataSource.getCompanyName().Result);
            SampleDataSource.loadSettings().Wait();
            Console.WriteLine("DisplayPrivacyPolicy: " + App.displayPrivacyPolicy);
            Console.WriteLine("ItemGridViewMargin: " + App.itemGridViewMargin);
            Console.WriteLine("ErrorURIMessage: " + App.errorURIMessage);

            foreach (SampleDataGroup group in groups)
            {
                Console.WriteLine("Group: " + group.Title + " | " + group.ImagePath + " | " + group.Description);
                foreach (SampleDataItem item in group.Items)
                {
                    Console.WriteLine("  Item: " + item.Title + " | " + item.ImagePath + " | " + item.ShortDescription + " | " + item.HyperLink + " | " + item.StoreId);
                }
            }

            SampleDataGroup firstGroup = groups.FirstOrDefault();
            if (firstGroup != null)
            {
                SampleDataGroup foundGroup = SampleDataSource.GetGroup(firstGroup.UniqueId);
                Console.WriteLine("GetGroup(" + firstGroup.UniqueId + "): " + (foundGroup == null ? "(none)" : foundGroup.Items.Count + " items"));
                SampleDataItem firstItem = firstGroup.Items.FirstOrDefault();
                if (firstItem != null)
                {
                    SampleDataItem foundItem = SampleDataSource.GetItem(firstItem.UniqueId);
                    Console.WriteLine("GetItem(" + firstItem.UniqueId + "): " + (foundItem == null ? "(none)" : "in " + foundItem.Group.Title));
                }
            }

            // An error is reported once: the second call finds it cleared.
            Console.WriteLine("Error: " + (SampleDataSource.getError() ?? "(none)"));
            Console.WriteLine("Error: " + (SampleDataSource.getError() ?? "(none)"));
        }
    }
}
