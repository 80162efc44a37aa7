/*
 * Each test runs Example.exe as a child process in a fresh temporary folder, optionally writing a
 * configuration XML into its LocalState subfolder first, and then checks the text the example
 * prints. RunExample prepares the folder, starts the process, requires exit code 0 and returns the
 * output with carriage returns removed, so expected strings can use plain "\n". The facts cover
 * the fallback with no local file, mapping of groups and items, settings values, a malformed file,
 * and name lookups.
 */
using System;
using System.Diagnostics;
using System.IO;
using Enterprise_Store.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SampleDataSource keeps the resolved file and the groups for the life of the process, so each
    /// configuration runs the example in a process of its own, in a folder of its own.
    /// </summary>
    public class StoreDataTests
    {
        /// <summary>
        /// The folder comes from Path.GetRandomFileName, so each run starts empty. It is handed
        /// back so a test can build the absolute LocalState paths it expects in the output.
        /// </summary>
        private static string RunExample(string localXml, out string folder)
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "LocalState"));
            // The file is written only when localXml is not null; with null, LocalState stays
            // empty.
            if (localXml != null) File.WriteAllText(Path.Combine(folder, "LocalState", Enterprise_Store.App.ConfigurationFile), localXml);
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process example = Process.Start(start))
            {
                // Reading all of the output before WaitForExit keeps the child from stalling on a
                // full output pipe while the test waits for it to exit.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                // A nonzero exit code fails the test even if the printed text would have matched.
                Assert.Equal(0, example.ExitCode);
                return output.Replace("\r", "");
            }
        }

        /// <summary>
        /// Overload for tests that do not need the folder path.
        /// </summary>
        private static string RunExample(string localXml)
        {
            string folder;
            return RunExample(localXml, out folder);
        }

        [Fact]
        public void WithoutLocalFileThePackagedStructureIsRead()
        {
            // Null means no local file, and the expected lines show the Contoso data.
            string output = RunExample(null);

            Assert.Contains("Company: Contoso\n", output);
            Assert.Contains("ItemGridViewMargin: 116,137,40,46\n", output);
            Assert.Contains("Group: Office | Assets/WindowsStore.png | Applications for the office\n", output);
            Assert.Contains("  Item: Mail | Assets/MediumGreen.png | Company mail | https://mail.contoso.com/?user=me&lang=en | \n", output);
            Assert.Contains("GetGroup(Office): 2 items\nGetItem(Mail): in Office\nError: (none)\n", output);
        }

        [Fact]
        public void LocalFileIsReadInsteadAndItsGroupsAndItemsMapped()
        {
            string folder;
            // According to the expected lines, the comment node and the App with an empty Name
            // give no item, and a missing or empty Logo prints Assets/LightBlue.png. "??" in a
            // link or logo prints as "&", and a "local\" prefix resolves under LocalState.
            string output = RunExample(@"<xml companyName='Local'>
                <ApplicationGroup name='Web' image='https://img.example/a.png?x=1'>
                  <App><Name>One</Name><Logo>lync15</Logo><HyperLink>https://a.example/?p=1??q=2</HyperLink><MSStoreID>S1</MSStoreID></App>
                  <!-- a comment between the apps -->
                  <App><Name></Name><Logo>LightPurple</Logo></App>
                  <App><Name>Two</Name><Logo></Logo><ShortDescription>second</ShortDescription></App>
                  <App><Name>Three</Name></App>
                  <App><Name>Four</Name><Logo>local\four.png</Logo></App>
                  <App><Name>Five</Name><Logo>https://img.example/f.png?a=1??b=2</Logo></App>
                  <App><Name>Six</Name><Logo>lightblue</Logo></App>
                </ApplicationGroup>
                <ApplicationGroup image='windowsSTORE'/>
                <ApplicationGroup name='Local' image='local\pics\g.png'/>
                <ApplicationGroup name='Other' image='g.png' description='d'/>
                <ApplicationGroup name='None'/>
              </xml>", out folder);
            string local = Path.Combine(folder, "LocalState");

            Assert.StartsWith("Company: Local\n", output);
            // The group without a name prints as "Application Group 1". A bare "g.png" gains the
            // Assets/ prefix, and a group without an image prints an empty image field.
            Assert.Contains("Group: Web | https://img.example/a.png?x=1 | \n"
                + "  Item: One | Assets/Lync15.png |  | https://a.example/?p=1&q=2 | S1\n"
                + "  Item: Two | Assets/LightBlue.png | second |  | \n"
                + "  Item: Three | Assets/LightBlue.png |  |  | \n"
                + "  Item: Four | " + local + "\\four.png |  |  | \n"
                + "  Item: Five | https://img.example/f.png?a=1&b=2 |  |  | \n"
                + "  Item: Six | Assets/lightblue |  |  | \n"
                + "Group: Application Group 1 | Assets/WindowsStore.png | \n"
                + "Group: Local | " + local + "\\pics\\g.png | \n"
                + "Group: Other | Assets/g.png | d\n"
                + "Group: None |  | \n", output);
        }

        [Fact]
        public void SettingsAreReadFromTheStructureFile()
        {
            // Values are padded with spaces here, yet the expected output shows them trimmed. "No"
            // prints False, and ErrorURIMessage comes from the Error named URIFormatException. The
            // missing companyName prints an empty company.
            string output = RunExample(@"<xml><Settings>
                <ErrorMessages><Error name='Other'>no</Error><Error name='URIFormatException'>Bad link</Error></ErrorMessages>
                <DisplayPrivacyPolicy> No </DisplayPrivacyPolicy>
                <StoryBoardLayout_GridMaring> 1,2,3,4 </StoryBoardLayout_GridMaring>
              </Settings></xml>");

            Assert.Contains("Company: \nDisplayPrivacyPolicy: False\nItemGridViewMargin: 1,2,3,4\nErrorURIMessage: Bad link\n", output);

            // In this run, "nope" prints True. With both StoryBoardLayout_GridMargin and
            // StoryBoardLayout_GridMaring present, the expected margin is the GridMargin value.
            output = RunExample(@"<xml><Settings><DisplayPrivacyPolicy>nope</DisplayPrivacyPolicy>
                <StoryBoardLayout_GridMargin>5,6,7,8</StoryBoardLayout_GridMargin><StoryBoardLayout_GridMaring>1,2,3,4</StoryBoardLayout_GridMaring>
              </Settings></xml>");

            Assert.Contains("DisplayPrivacyPolicy: True\nItemGridViewMargin: 5,6,7,8\n", output);
        }

        [Fact]
        public void ABrokenFileGivesNoGroupsAndItsErrorOnce()
        {
            // The XML is cut off after an open ApplicationGroup. The expected output ends with the
            // encoding error once, then "Error: (none)" when the error is read again.
            string output = RunExample("<xml companyName='x'><ApplicationGroup name='a'>");

            Assert.DoesNotContain("Group:", output);
            Assert.EndsWith("Error: " + Enterprise_Store.App.errorXMLEncoding + "\nError: (none)\n", output);
        }

        [Fact]
        public void LookupsFindOnlyANameUsedOnce()
        {
            // Both groups are named A and both items X. A lookup by a name that occurs twice is
            // expected to print (none).
            string output = RunExample("<xml><ApplicationGroup name='A'><App><Name>X</Name></App></ApplicationGroup>"
                + "<ApplicationGroup name='A'><App><Name>X</Name></App></ApplicationGroup></xml>");

            Assert.Contains("GetGroup(A): (none)\nGetItem(X): (none)\n", output);
            // This call runs in the test process itself, not in Example.exe, and passing "Groups"
            // must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => SampleDataSource.GetGroups("Groups"));
        }
    }
}
