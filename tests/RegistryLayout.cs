using System;
using System.IO;
using IxvoVia.Class;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvoVia.Tests
{
    /// <summary>
    /// Lays out product keys and folders for one test and removes them after it. The shared Vars
    /// start empty, with the caption Brand and a product folder whose name holds it.
    /// </summary>
    public abstract class RegistryLayout : IDisposable
    {
        protected const String Hive = "S-1-5-21-IxvoViaTest";
        protected readonly String root = Path.Combine(Path.GetTempPath(), "ixvovia-test");
        protected readonly String brandFolder;
        protected readonly String location;

        protected RegistryLayout()
        {
            Vars.acadList.Clear();
            Vars.thirdPartyList.Clear();
            Vars.thirdPartyCheck.Clear();
            Vars.brandcaption = "Brand";
            Vars.IxdeRopath = brandFolder = root + "/brand";
            location = root + "/product";
            Directory.CreateDirectory(brandFolder);
            Directory.CreateDirectory(location + "/UserDataCache/Support");
            Directory.CreateDirectory(root + "/roam/Support");
        }

        /// <summary>
        /// Writes the value in the current user's key and in the test hive under HKEY_USERS.
        /// </summary>
        protected static void Lay(String key, String name, String value)
        {
            RFunct.WriteValue(Registry.CurrentUser, key, name, value);
            RFunct.WriteValue(Registry.Users, Hive + "\\" + key, name, value);
        }

        protected static void AssertBoth(String expected, String key, String name)
        {
            Assert.Equal(expected, RFunct.ReadValue(Registry.CurrentUser, key, name));
            Assert.Equal(expected, RFunct.ReadValue(Registry.Users, Hive + "\\" + key, name));
        }

        public void Dispose()
        {
            foreach (String key in new[] { @"SOFTWARE\Bluebeam Software", @"SOFTWARE\IxvoViaTest", @"SOFTWARE\CADSTA" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            Registry.Users.DeleteSubKeyTree(Hive, false);
            Directory.Delete(root, true);
        }
    }
}
