/*
 * Runs each pass end to end through Program.Main with a user's arguments, after laying a product
 * key in HKEY_LOCAL_MACHINE and profile values in the current user's key. It then checks the files
 * and values left behind. Main finds products itself through DoReg, so the tests also check the
 * entry that it records. The failing Repair cases start the built program in its own mono process,
 * which lets the test read its standard error and exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxvoVia.Class;
using Microsoft.Win32;
using Xunit;

namespace IxvoVia.Tests
{
    /// <summary>
    /// Each pass run through Program as a user starts it.
    /// </summary>
    public class PassTests : RegistryLayout
    {
        [Fact]
        public void InstallCopiesTheMenuAndPutsTheProductFolderFirstInEveryProfile()
        {
            const String Key = @"SOFTWARE\Bluebeam Software\21\Revu";
            RFunct.WriteValue(Registry.LocalMachine, Key, "RevuLauncherFolder", location);
            File.WriteAllText(location + "/UserDataCache/Support/acad.cui", "menu");
            RFunct.WriteValue(Registry.CurrentUser, Key, "RoamableRootFolder", root + @"/roam\");
            // Besides the caption entry being replaced, a folder under one user's profile is
            // expected back as %USERPROFILE%\appdata\roaming\X, so the stored value no longer
            // names that user.
            Lay(Key + @"\Profiles\Default\General", "ACAD", @"C:\Brand\old;C:\Users\ann\appdata\roaming\X;C:\A");

            Program.Main(new[] { "Install", brandFolder, "Brand" });

            // The folder field comes from RevuLauncherFolder, and the fourth field stays null.
            Assert.Equal(new[] { "Bluebeam Revu 21", location, Key, null }, Vars.acadList.Single());
            Assert.Equal("menu", File.ReadAllText(root + "/roam/Support/acad.cui"));
            AssertBoth(brandFolder + @";%USERPROFILE%\appdata\roaming\X;C:\A", Key + @"\Profiles\Default\General", "ACAD");
        }

        [Fact]
        public void RepairReadsTheListCopiesTheTemplateAndCreatesThePlotStyleFolder()
        {
            const String Key = @"SOFTWARE\IxvoViaTest\21\Revu";
            Directory.CreateDirectory(root + "/repair");
            // The list file is the repair folder joined with the list name plus .in. Its line
            // holds $-separated fields, the last being the product key.
            File.WriteAllText(root + "/repair/list.in", "x$Name$" + Key + "\n");
            RFunct.WriteValue(Registry.LocalMachine, Key, "RevuLauncherFolder", location);
            File.WriteAllText(brandFolder + "/IxdeRo.dwt", "template");
            // The template should land only in the first TemplatePath entry, and the
            // PrinterStyleSheetDir folder, absent until now, should be created.
            RFunct.WriteValue(Registry.CurrentUser, Key + @"\Profiles\Default\General", "TemplatePath", root + "/templates;" + root + "/other");
            RFunct.WriteValue(Registry.CurrentUser, Key + @"\Profiles\Default\General", "PrinterStyleSheetDir", root + "/plot");

            Program.Main(new[] { "Repair", brandFolder, "Brand", root + "/repair", "list" });

            Assert.Equal("template", File.ReadAllText(root + "/templates/IxdeRo.dwt"));
            Assert.True(Directory.Exists(root + "/plot"));
        }

        [Fact]
        public void UnInstallScansTheWholeVersionKeyRewritesItsProfilesAndRemovesTheStyleSheet()
        {
            const String Key = @"SOFTWARE\Bluebeam Software\21\Revu";
            RFunct.WriteValue(Registry.LocalMachine, Key, "RevuLauncherFolder", location);
            RFunct.WriteValue(Registry.CurrentUser, Key + @"\Profiles\Default\General", "ACAD", @"C:\Brand\old;C:\A");
            RFunct.WriteValue(Registry.CurrentUser, Key + @"\Profiles\Default\General", "PrinterStyleSheetDir", root + "/plot");
            Directory.CreateDirectory(root + "/plot");
            // The style sheet is named from the caption in capitals, BRAND.ctb for Brand, and
            // uninstall should delete it.
            File.WriteAllText(root + "/plot/BRAND.ctb", "styles");

            Program.Main(new[] { "UnInstall", brandFolder, "Brand" });

            Assert.Equal(new[] { "Bluebeam Revu 21", location, Key, null }, Vars.acadList.Single());
            Assert.Equal(brandFolder + @";C:\A", RFunct.ReadValue(Registry.CurrentUser, Key + @"\Profiles\Default\General", "ACAD"));
            Assert.False(File.Exists(root + "/plot/BRAND.ctb"));
        }

        [Theory]
        [InlineData(null, "Brand: Some files has been modified or deleted.")]
        [InlineData("x$Name", "Brand: Index was outside the bounds of the array.")]
        public void RepairWithoutAUsableListShowsTheMessageAndExitsZero(String line, String message)
        {
            Directory.CreateDirectory(root + "/repair");
            // With a null line, the list file is never written. The line x$Name has only two
            // $-fields, and the expected text is the message of an IndexOutOfRangeException,
            // prefixed with the caption by the MessageBox stub.
            if (line != null) File.WriteAllText(root + "/repair/list.in", line + "\n");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" Repair \"" + brandFolder + "\" Brand \"" + root + "/repair\" list")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };

            using (Process program = Process.Start(start))
            {
                // Standard error is read to its end before WaitForExit, since a child blocked on a
                // full pipe would never exit.
                String error = program.StandardError.ReadToEnd();
                program.WaitForExit();
                Assert.Equal(message, error.Trim());
                Assert.Equal(0, program.ExitCode);
            }
        }

        [Fact]
        public void DoRegRecordsALaidOutThirdPartyApplication()
        {
            Vars.Mode = InstallMode.Install;
            // With nothing laid out under the third-party key, the scan records no application.
            new Regfun().DoReg();
            Assert.Empty(Vars.thirdPartyList);

            const String Key = @"SOFTWARE\CADSTA\CADSTA Elements\Release 2010\APPLICATIONS\CADSTA Max";
            RFunct.WriteValue(Registry.LocalMachine, Key, "Name", "CADSTA Max");
            RFunct.WriteValue(Registry.LocalMachine, Key, "Module", @"C:\CADSTA\Max\max.dll");
            // The release text " 2010", leading space included, is appended after a space, giving
            // two spaces before 2010 in the name. The folder is the directory of the Module path.
            new Regfun().DoReg();

            Assert.Equal(new[] { "CADSTA Max  2010", @"C:\CADSTA\Max", Key }, Vars.thirdPartyList.Single());
            Assert.Equal(new[] { " 2010" }, Vars.thirdPartyCheck);
        }
    }
}
