/*
 * Tests how descriptors in a local repository are found. When database.xml is present, it is
 * validated by its XSD and the descriptors come from it. Otherwise the folders are walked for
 * descriptor files. Each test builds a repository with one package at the top and one nested under
 * a drivers folder. The database tests switch the current directory to a fresh one and restore it
 * in finally.
 */
using System;
using System.Collections;
using System.IO;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.Quest;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Xunit;

namespace Tvsu.Tests
{
    public class RepositoryTests
    {
        private static string NewRepository()
        {
            // These settings are static and shared by every test, so each repository setup turns
            // ConnectFromConnector off and gives the database manager a NullLogger.
            UNCAuthenticator.ConnectFromConnector = false;
            LocalRepositoryDatabaseManager.Logger = new NullLogger();
            string repository = TestEnvironment.NewInstallationDir();
            foreach (string package in new string[] { "n1abc01us", "drivers/n1abc02us" })
            {
                Directory.CreateDirectory(repository + package);
                // Each package folder holds a descriptor named after the folder with the _2_.xml
                // suffix, plus a readme.xml the folder search is expected not to return.
                File.WriteAllText(repository + package + "/" + Path.GetFileName(package) + "_2_.xml", "<Package/>");
                File.WriteAllText(repository + package + "/readme.xml", "<readme/>");
            }
            // The trailing slash is trimmed so the path joins with slash-led names such as
            // /database.xml.
            return repository.TrimEnd('/');
        }

        [Fact]
        public void GetDescriptorsSelectsTheDatabaseEntriesOfTheMachine()
        {
            string repository = NewRepository();
            File.Copy(TestEnvironment.BinDir + "data/database.xml", repository + "/database.xml");
            File.Copy(TestEnvironment.BinDir + "data/database.xsd", repository + "/database.xsd");
            string currentDirectory = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = TestEnvironment.NewInstallationDir();
            try
            {
                // Both database entries are expected for these arguments, and Url is relative to
                // the repository root with backslash separators.
                Descriptor[] descriptors = LocalRepositoryDatabaseManager.GetDescriptors(repository, "2373", "Windows 7", "en", "");

                Assert.Equal(2, descriptors.Length);
                Assert.Equal(@"\n1abc01us\n1abc01us_2_.xml", descriptors[0].Url);
                Assert.Equal("n1abc02us_2_.xml", descriptors[1].FileName);
                Assert.Equal("NotDisplay", descriptors[1].DisplayLicense);
                // Progress reports 100 once the lookup has finished.
                Assert.Equal(100, LocalRepositoryDatabaseManager.Progress());
                // The current directory was switched to an empty one, so this shows no
                // database.xml is left behind there.
                Assert.False(File.Exists("database.xml"));
            }
            finally
            {
                System.Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Fact]
        public void AnInvalidDatabaseIsRefused()
        {
            string repository = NewRepository();
            // This database does not pass the copied schema, so GetDescriptors is expected to
            // throw rather than search the folders.
            File.WriteAllText(repository + "/database.xml", "<Database><Package/></Database>");
            File.Copy(TestEnvironment.BinDir + "data/database.xsd", repository + "/database.xsd");
            string currentDirectory = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = TestEnvironment.NewInstallationDir();
            try
            {
                Assert.Throws<LocalRepositoryDatabaseException>(() => LocalRepositoryDatabaseManager.GetDescriptors(repository, "2373", "Windows 7", "EN", ""));
            }
            finally
            {
                System.Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Fact]
        public void WithoutDatabaseTheFoldersAreSearched()
        {
            string repository = NewRepository();
            ArrayList searched = new ArrayList();
            // The static delegate records each visited folder relative to the repository and is
            // cleared in finally so no other test sees it.
            RepositoryFolderSearch.sfolderDelegate = delegate(string folder) { searched.Add(folder.Substring(repository.Length)); };
            try
            {
                Descriptor[] descriptors = LocalRepositoryDatabaseManager.GetDescriptors(repository, "2373", "Windows 7", "EN", "");

                string[] fileNames = Array.ConvertAll(descriptors, d => d.FileName);
                // Both lists are sorted because only what is found is checked, not the order of
                // the search.
                Array.Sort(fileNames);
                searched.Sort();
                Assert.Equal(new string[] { "n1abc01us_2_.xml", "n1abc02us_2_.xml" }, fileNames);
                // Every folder below the root is visited, including drivers, which holds no
                // descriptor of its own.
                Assert.Equal(new string[] { "/drivers", "/drivers/n1abc02us", "/n1abc01us" }, (string[])searched.ToArray(typeof(string)));
                Assert.EndsWith("_2_.xml", descriptors[0].Url);
                // After the search, CurrentSearchingFolder still names a folder inside the
                // repository.
                Assert.StartsWith(repository, RepositoryFolderSearch.CurrentSearchingFolder);
            }
            finally
            {
                RepositoryFolderSearch.sfolderDelegate = null;
            }
        }
    }
}
