/*
 * Calls doInstall, doUnInstall and doAutoCAD directly, one test per kind of product key the passes
 * tell apart. Because Program.Main is bypassed, each test sets Vars.Mode itself before a pass. Lay
 * writes each profile value twice and AssertBoth reads both copies, so every expectation covers
 * both the current user and the HKEY_USERS test hive.
 */
using System;
using System.IO;
using System.Linq;
using IxvoVia.Class;
using Microsoft.Win32;
using Xunit;

namespace IxvoVia.Tests
{
    /// <summary>
    /// The product kinds that the passes tell apart by their key names, each rewritten for the
    /// current user and for a hive under HKEY_USERS.
    /// </summary>
    public class BranchTests : RegistryLayout
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own Regfun, working over
        /// the Vars that RegistryLayout clears.
        /// </summary>
        private readonly Regfun regfun = new Regfun();

        [Fact]
        public void LtKeysRewriteSupportCopyTheCuixAndSetPop6ByMode()
        {
            const String Key = @"SOFTWARE\IxvoViaTest\R18.0\ACADLT";
            File.WriteAllText(location + "/UserDataCache/Support/acadlt.cuix", "menu");
            RFunct.WriteValue(Registry.CurrentUser, Key, "RoamableRootFolder", root + @"/roam\");
            // The first entry holds the caption Brand, so the install should replace it:
            // C:\Brand\old;C:\A becomes <root>/brand;C:\A, with the rest kept in order.
            Lay(Key + @"\Profiles\Default\General", "Support", @"C:\Brand\old;C:\A");

            Vars.Mode = InstallMode.Install;
            regfun.doInstall(location, Key);

            Assert.Equal("menu", File.ReadAllText(root + "/roam/Support/acadlt.cuix"));
            AssertBoth(brandFolder + @";C:\A", Key + @"\Profiles\Default\General", "Support");
            // Pop6 was never laid out, so the install must create it; uninstall then writes a
            // different value back instead of removing it.
            AssertBoth("brandd POP1", Key + @"\Profiles\Default\Menus", "Pop6");

            Vars.Mode = InstallMode.UnInstall;
            regfun.doUnInstall(location, Key);

            AssertBoth("ACADLT pop6", Key + @"\Profiles\Default\Menus", "Pop6");
        }

        [Fact]
        public void ZwcadKeysAreFoundByLocationAndRewriteConfig()
        {
            const String Key = @"SOFTWARE\IxvoViaTest\ZWCAD\2020";
            // The install folder comes from Location under HKEY_LOCAL_MACHINE. The recorded entry
            // holds the folder's last name, the folder, the key and a null.
            RFunct.WriteValue(Registry.LocalMachine, Key, "Location", root + "/zwcad 2020");
            Lay(Key + @"\Profiles\Default\Config", "ZWCAD", @"C:\Brand\old;C:\A");
            Vars.Mode = InstallMode.Install;

            regfun.doAutoCAD(Key);
            Assert.Equal(new[] { "zwcad 2020", root + "/zwcad 2020", Key, null }, Vars.acadList.Single());
            regfun.doInstall(Vars.acadList[0][1], Vars.acadList[0][2]);

            AssertBoth(brandFolder + @";C:\A", Key + @"\Profiles\Default\Config", "ZWCAD");
        }

        [Fact]
        public void ProgecadKeysAreFoundByCurDirAndRewriteTheFiveConfigValues()
        {
            const String Key = @"SOFTWARE\IxvoViaTest\progeCAD\2020";
            String[] values = { "Blocks", "Menu", "SRCHPATH", "BLOCKSPATH", "MENUPATH" };
            // Here the folder is read from CurDir, and the recorded key gains the Revu segment
            // that the profiles sit under.
            RFunct.WriteValue(Registry.LocalMachine, Key + @"\Revu\Capabilities", "CurDir", root + "/progecad 2020");
            foreach (String value in values) Lay(Key + @"\Revu\Profiles\Default\Config", value, @"C:\Brand\old;C:\A");
            Vars.Mode = InstallMode.Install;

            regfun.doAutoCAD(Key);
            Assert.Equal(new[] { "progecad 2020", root + "/progecad 2020", Key + @"\Revu", null }, Vars.acadList.Single());
            regfun.doInstall(Vars.acadList[0][1], Vars.acadList[0][2]);

            foreach (String value in values) AssertBoth(brandFolder + @";C:\A", Key + @"\Revu\Profiles\Default\Config", value);
        }

        [Fact]
        public void TrustedPathsAreCreatedAndRewrittenFromR191On()
        {
            const String Key = @"SOFTWARE\IxvoViaTest\R20.0";
            const String OldKey = @"SOFTWARE\IxvoViaTest\R19.0";
            // The General values only make the profile keys exist. Fresh has no TRUSTEDPATHS yet,
            // and R19.0 lies below the release where trusted paths begin.
            foreach (String key in new[] { Key + @"\Profiles\Default", Key + @"\Profiles\Fresh", OldKey + @"\Profiles\Default" })
                Lay(key + @"\General", "ACAD", @"C:\A");
            Lay(Key + @"\Profiles\Default\Variables", "TRUSTEDPATHS", @"C:\Brand\old;C:\T");
            Vars.Mode = InstallMode.Install;

            regfun.doInstall(location, Key);
            regfun.doInstall(location, OldKey);

            AssertBoth(brandFolder + @";C:\T", Key + @"\Profiles\Default\Variables", "TRUSTEDPATHS");
            AssertBoth(brandFolder, Key + @"\Profiles\Fresh\Variables", "TRUSTEDPATHS");
            AssertBoth(null, OldKey + @"\Profiles\Default\Variables", "TRUSTEDPATHS");
        }
    }
}
