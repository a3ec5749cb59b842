/*
 * Collects installed product keys from HKEY_LOCAL_MACHINE into the shared Vars.acadList, then
 * rewrites CAD profile settings so that Vars.IxdeRopath leads each profile's support search path
 * and, for newer releases, its trusted paths. DoReg drives discovery: it passes either a fixed
 * list of version keys or, in Repair mode, the keys listed in a .in file to doAutoCAD. doInstall
 * and doUnInstall hand one product key to doAllprofiles, which handles the current user through
 * doAllprofilesAdmin and then every hive under HKEY_USERS through doAllprofilesLocalUsers.
 * Vars.Mode decides which file steps run; template copying happens only outside Install
 * mode, Repair creates the plot style folder and UnInstall removes BRAND.ctb from it.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows;
using System.Linq;
using System.IO;
using System.Management;
using IxvoVia.Class;


namespace IxvoVia
{
    /// <summary>
    /// Keeps no instance fields. Results go to the shared Vars lists, the registry and the file
    /// system. The methods read Vars.Mode, Vars.IxdeRopath and Vars.brandcaption, so
    /// these are expected to be set before any of them runs.
    /// </summary>
    public class Regfun
    {

        /// <summary>
        /// The two 32-bit halves of a locally unique identifier, as filled in by
        /// LookupPrivilegeValue.
        /// </summary>
        public struct LUID
        {
            public Int32 LowPart;
            public Int32 HighPart;
        }

        /// <summary>
        /// Buffer passed by reference to AdjustTokenPrivileges to describe the privilege to change
        /// and its attributes.
        /// </summary>
        public struct TOKEN_PRIVILEGES
        {
            public Int32 PrivilegeCount;
            public LUID Luid;
            public Int32 Attributes;
        }

        /// <summary>
        /// Access rights asked of OpenProcessToken so the token can be read and its privileges
        /// adjusted.
        /// </summary>
        public const Int32 TOKEN_ADJUST_PRIVILEGES = 0x20;
        public const Int32 TOKEN_QUERY = 0x8;
        /// <summary>
        /// Attribute value that switches a privilege on when passed to AdjustTokenPrivileges.
        /// </summary>
        public const Int32 SE_PRIVILEGE_ENABLED = 0x2;
        /// <summary>
        /// Privilege names resolved with LookupPrivilegeValue; Windows requires the restore and
        /// backup privileges to be enabled before a hive can be loaded or unloaded.
        /// </summary>
        public const String SE_RESTORE_NAME = "SeRestorePrivilege";
        public const String SE_BACKUP_NAME = "SeBackupPrivilege";
        /// <summary>
        /// Predefined root handle for HKEY_USERS, given as the hKey argument of RegLoadKey and
        /// RegUnLoadKey, which is why those take uint.
        /// </summary>
        public const UInt32 HKEY_USERS = 0x80000003;

        /// <summary>
        /// Opens the access token of a process handle into tokenhandle; handles are carried as
        /// Int32 and a nonzero return means success.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 OpenProcessToken(Int32 ProcessHandle, Int32 DesiredAccess, ref Int32 tokenhandle);

        /// <summary>
        /// Returns the pseudo-handle of the running process, suitable as the first argument of
        /// OpenProcessToken.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 GetCurrentProcess();

        /// <summary>
        /// Fills lpLuid with the identifier of the named privilege; a null system name means the
        /// local machine.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 LookupPrivilegeValue(string lpsystemname, string lpname, [MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid);

        /// <summary>
        /// Applies the privilege settings in Newstate to the token; the last three arguments take
        /// no previous-state buffer.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 AdjustTokenPrivileges(Int32 tokenhandle, Int32 disableprivs, [MarshalAs(UnmanagedType.Struct)] ref TOKEN_PRIVILEGES Newstate, Int32 bufferlength, Int32 PreviousState, Int32 Returnlength);

        /// <summary>
        /// Loads a hive file as subkey lpSubKey under hKey; the return value is a Win32 error code,
        /// zero on success.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Int32 RegLoadKey(uint hKey, string lpSubKey, string lpFile);

        /// <summary>
        /// Unloads the hive subkey lpSubKey from hKey; doAllprofiles calls this once for each hive
        /// name under HKEY_USERS.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Int32 RegUnLoadKey(uint hKey, string lpSubKey);
        /// <summary>
        /// Fills Vars.acadList with installed products by passing one registry key at a time to
        /// doAutoCAD; the key source depends on Vars.Mode.
        /// </summary>
        public void DoReg()
        {
            // HKEY_LOCAL_MACHINE keys, one per version. doAutoCAD ignores a key it cannot read, so
            // listing versions that are not installed adds nothing.
            String[] versionKeys = { @"SOFTWARE\Bluebeam Software\21",
                                   @"SOFTWARE\Bluebeam Software\20",
                                   @"SOFTWARE\Bluebeam Software\2019",
                                   @"SOFTWARE\Bluebeam Software\2018",
                                   @"SOFTWARE\Bluebeam Software\2017"
                                  };

            // Repair mode reads the keys to process from RepairPath\brandfilename.in instead of
            // the fixed list, e.g. RepairPath C:\R and brandfilename B give C:\R\B.in.
            if (Vars.Mode == InstallMode.Repair)
            {
                FileInfo fiFile = new FileInfo(Vars.RepairPath + "\\" + Vars.brandfilename + ".in");
                if (fiFile.Exists)
                {
                    using (StreamReader sr = new StreamReader(fiFile.FullName))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            try
                            {
                                // Each line is split on '$' and field 0 is ignored, e.g.
                                // x$Name$SOFTWARE\A\21 sets ProductToRepair to Name and
                                // RepairRegKey to SOFTWARE\A\21. With several lines, the last
                                // line's values remain.
                                Vars.ProductToRepair = line.Trim().Split('$')[1];
                                Vars.RepairRegKey = line.Trim().Split('$')[2];
                                // doAutoCAD adds one Vars.acadList entry for each line whose key
                                // resolves to an install folder.
                                this.doAutoCAD(line.Trim().Split('$')[2]);
                            }
                            catch (Exception ex)
                            {
                                // A line with fewer than three '$' fields throws on the index, and
                                // any exception from doAutoCAD lands here too. The program then
                                // exits with code 0, leaving later lines unread.
                                MessageBox.Show(ex.Message, Vars.brandcaption, MessageBoxButton.OK, MessageBoxImage.Error);
                                Environment.Exit(0);
                            }
                        }
                    }
                }
                else
                {
                    // Without the list file nothing can be repaired, so the program shows the
                    // message and exits with code 0.
                    MessageBox.Show("Some files has been modified or deleted.", Vars.brandcaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
            }
            else
            {
                // Any mode other than Repair scans every fixed version key.
                foreach (String versionKey in versionKeys)
                {
                    this.doAutoCAD(versionKey);
                }
            }

            // Add this for future possible third party product.
            String[] thirdPartyKeys =  {  @"SOFTWARE\drcauto\!SlingShot Max\Release 2008\APPLICATIONS\Toolkit Max",
                                     @"SOFTWARE\drcauto\!SlingShot Max\Release 2009\APPLICATIONS\Toolkit Max",
                                     @"SOFTWARE\drcauto\!SlingShot Max\Release 2010\APPLICATIONS\Toolkit Max",
                                    
                                     @"SOFTWARE\Wow6432Node\drcauto\!SlingShot Max\Release 2008\APPLICATIONS\Toolkit Max",
                                     @"SOFTWARE\Wow6432Node\drcauto\!SlingShot Max\Release 2009\APPLICATIONS\Toolkit Max",
                                     @"SOFTWARE\Wow6432Node\drcauto\!SlingShot Max\Release 2010\APPLICATIONS\Toolkit Max",
                                    
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2008\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2009\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2010\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2011\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2012\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\CADSTA\CADSTA Elements\Release 2013\APPLICATIONS\CADSTA Max",

                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2008\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2009\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2010\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2011\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2012\APPLICATIONS\CADSTA Max",
                                     @"SOFTWARE\Wow6432Node\CADSTA\CADSTA Elements\Release 2013\APPLICATIONS\CADSTA Max" };

            foreach (String thirdPartyKey in thirdPartyKeys)
            {
                this.doThirdParty(thirdPartyKey);
            }
        }
        /// <summary>
        /// Copies the menu customization file from the install folder in location into the user's
        /// roaming Support folder, then rewrites every profile of keyName through doAllprofiles.
        /// </summary>
        public void doInstall(string location, string keyName)
        {
            // RoamableRootFolder is read from HKEY_CURRENT_USER and joined directly with Support\,
            // so the value is expected to end with a backslash.
            string roamableRootFolder = RFunct.ReadValue(Registry.CurrentUser, keyName, "RoamableRootFolder");

            String cuix_file;
            // The file name comes from the release text in the key. LT keys holding R15 to R18 get
            // acadlt.cuix, other LT keys acadlt.cui. Other keys holding R18.0, R18.1, R18.2 or
            // R19.0 get acad.cuix, all others acad.cui; for example R19.1 gives acad.cui.
            if (keyName.Contains("LT"))
            {
                if (keyName.Contains("R15") || keyName.Contains("R16") || keyName.Contains("R17") || keyName.Contains("R18")) cuix_file = "acadlt.cuix"; else cuix_file = "acadlt.cui";
            }
            else
            {
                if (keyName.Contains("R18.0") || keyName.Contains("R18.1") || keyName.Contains("R18.2") || keyName.Contains("R19.0")) cuix_file = "acad.cuix"; else cuix_file = "acad.cui";
            }
            // fileCopy overwrites any existing copy and falls back to localized Support folders
            // when the file is not directly under UserDataCache\Support.
            fileCopy(location + @"\UserDataCache\Support\" + cuix_file , roamableRootFolder + @"Support\" + cuix_file);

            LogBL.WriteLog("Installing ...");
            doAllprofiles(keyName);
        }

        /// <summary>
        /// Runs the same profile pass as doInstall but copies no menu file. The steps that differ
        /// by mode are chosen inside the profile methods from Vars.Mode.
        /// </summary>
        public void doUnInstall(string location, string keyName)
        {
            string roamableRootFolder = RFunct.ReadValue(Registry.CurrentUser, keyName, "RoamableRootFolder");

            LogBL.WriteLog("UnInstalling ...");
            //also remove registry info
            doAllprofiles(keyName);
        }

        /// <summary>
        /// Looks up one product key under HKEY_LOCAL_MACHINE. When both a name and an install
        /// folder can be read, it appends an array holding the name, the trimmed folder and the key
        /// to Vars.acadList; the fourth slot is left null.
        /// </summary>
        public void doAutoCAD(string curKey)
        {
            if (!curKey.ToLower().Contains("zwcad"))
            {
                // In Repair mode the last path segment of the listed key is cut off, e.g.
                // SOFTWARE\A\21\Revu becomes SOFTWARE\A\21. Replace removes every occurrence of that
                // segment, not just the trailing one; keys containing zwcad keep their full path.
                if (Vars.Mode == InstallMode.Repair)
                    curKey = curKey.Replace(@"\" + curKey.Split('\\').LastOrDefault(), string.Empty);
            }

            // A null subkey list ends the lookup, so an absent product adds nothing.
            String[] cadlang = RFunct.ReadSubKeys(Registry.LocalMachine, curKey);
            if (cadlang == null) return;
            if (curKey.ToLower().Contains("zwcad"))
            {
                String strLocation;
                String strProdName;

                // The product name is the last folder of Location, e.g. C:\Programs\Vendor\App
                // 2020 gives App 2020; the same value read again becomes the install folder.
                strProdName = RFunct.ReadValue(Registry.LocalMachine, curKey, "Location");
                if (strProdName != null) 
                  strProdName = new DirectoryInfo(strProdName).Name;

                strLocation = RFunct.ReadValue(Registry.LocalMachine, curKey, "Location");

                // An entry is added only when both name and folder were found, so a partly
                // registered product is skipped.
                if ((strProdName != null) && (curKey != null) && (strLocation != null))
                {
                    String[] strToAdd = new String[4];
                    strToAdd[0] = strProdName;
                    if (curKey.Contains("Wow6432Node"))
                    {
                        strToAdd[1] = strLocation.Trim();
                    }
                    else
                    {
                        strToAdd[1] = strLocation.Trim();
                    }
                    strToAdd[2] = curKey;
                    Vars.acadList.Add(strToAdd);
                    
                }
            }
            else
            {
               
                String revuInstallLocation;
                String strProdName;

                // The folder is read from the Revu subkey; the Capabilities path is used only for
                // keys containing progecad.
                string curKeyCapabilities = curKey + "\\Revu\\Capabilities";
                string curKeyRevu = curKey + "\\Revu";

                // Keys without progecad take their folder from RevuLauncherFolder; keys with it
                // take both name and folder from Capabilities\CurDir.
                if (!curKeyCapabilities.ToLower().Contains("progecad"))
                {
                    revuInstallLocation = RFunct.ReadValue(Registry.LocalMachine, curKeyRevu, "RevuLauncherFolder");
                    // The name is a fixed prefix plus a version label. A key ending in 21 or 20 is
                    // matched first, then one containing 2019, 2018 or 2017; anything else is
                    // labelled 2019.
                    strProdName = "Bluebeam Revu " + (curKey.EndsWith("21") ? "21" : curKey.EndsWith("20") ? "20" : curKey.Contains("2019") ? "2019" : curKey.Contains("2018") ? "2018" : curKey.Contains("2017") ? "2017" : "2019");
                }
                else
                {
                    strProdName = RFunct.ReadValue(Registry.LocalMachine, curKeyCapabilities, "CurDir");
                    if (strProdName != null)
                        strProdName = new DirectoryInfo(strProdName).Name;

                    revuInstallLocation = RFunct.ReadValue(Registry.LocalMachine, curKeyCapabilities, "CurDir");
                }
                if ((curKeyCapabilities != null) && (strProdName != null) && (revuInstallLocation != null))
                {
                    String[] strToAdd = new String[4];
                    strToAdd[0] = strProdName;
                    if (curKeyCapabilities.Contains("Wow6432Node"))
                    {
                        strToAdd[1] = revuInstallLocation.Trim();
                    }
                    else
                    {
                        strToAdd[1] = revuInstallLocation.Trim();
                    }
                    // Slot 2 holds the Revu subkey path rather than the Capabilities one.
                    strToAdd[2] = curKeyRevu;
                    Vars.acadList.Add(strToAdd);
                }
            }

        }
        
        /// <summary>
        /// Reads Module and Name from a key under HKEY_LOCAL_MACHINE and, when both exist, records
        /// a display name, folder and key in Vars.thirdPartyList and the release text in
        /// Vars.thirdPartyCheck.
        /// </summary>
        private void doThirdParty(string subKey)
        {
            String strLocation = RFunct.ReadValue(Registry.LocalMachine, subKey, "Module");
            String strName = RFunct.ReadValue(Registry.LocalMachine, subKey, "Name");

            if (strLocation != null && strName != null)
            {

                String strLong;
                String strLocationShort;

                // The five characters after Release include the leading space, e.g. ...\Release
                // 2009\... gives " 2009", so Name becomes "Name  2009" with two spaces. A key
                // without Release starts at index 6 instead.
                strLong = strName + " " + subKey.Substring(subKey.IndexOf("Release") + 7, 5);
                // The folder is the module path without its file name, e.g. C:\A\B\m.dll gives
                // C:\A\B; a path with no backslash makes Remove throw.
                strLocationShort = strLocation.Remove(strLocation.LastIndexOf('\\'));

                if ((subKey != null) && (strLong != null) && (strLocationShort != null))
                {
                    String[] strToAdd = new String[3];
                    strToAdd[0] = strLong;
                    strToAdd[1] = strLocationShort;
                    strToAdd[2] = subKey;
                    Vars.thirdPartyList.Add(strToAdd);
                    // Receives the same five-character release text as the display name, one entry
                    // per key found.
                    Vars.thirdPartyCheck.Add(subKey.Substring(subKey.IndexOf("Release") + 7, 5));
                }
            }
        }
        /// <summary>
        /// Copies sourceFilename to destFilename, overwriting. If the source is missing it tries
        /// localized variants in the order en-us, en-uk, en-au, en-nz. A failed copy is written to
        /// the log and the install goes on.
        /// </summary>
        private void fileCopy(string sourceFilename, string destFilename)
        {
            try
            {
                if (File.Exists(sourceFilename))
                {
                    File.Copy(sourceFilename, destFilename, true);
                }
                else if (File.Exists(sourceFilename.Replace(@"Support", @"en-us\Support")))
                {
                    // Replace inserts the locale before every occurrence of Support, e.g.
                    // C:\P\UserDataCache\Support\acad.cui becomes
                    // C:\P\UserDataCache\en-us\Support\acad.cui.
                    File.Copy(sourceFilename.Replace(@"Support", @"en-us\Support"), destFilename, true);
                }
                else if (File.Exists(sourceFilename.Replace(@"Support", @"en-uk\Support")))
                {
                    File.Copy(sourceFilename.Replace(@"Support", @"en-uk\Support"), destFilename, true);
                }
                else if (File.Exists(sourceFilename.Replace(@"Support", @"en-au\Support")))
                {
                    File.Copy(sourceFilename.Replace(@"Support", @"en-au\Support"), destFilename, true);
                }
                else if (File.Exists(sourceFilename.Replace(@"Support", @"en-nz\Support")))
                {
                    File.Copy(sourceFilename.Replace(@"Support", @"en-nz\Support"), destFilename, true);
                }
            }
            catch (Exception ex)
            {
                LogBL.WriteLog("fileCopy " + destFilename + " " + ex.Message);
            }
        }

        private void makelog()
        {
        }

        /// <summary>
        /// First rewrites the current user's profiles, then those in every user hive under
        /// HKEY_USERS, and asks to unload each hive afterwards.
        /// </summary>
        private static void doAllprofiles(string keyName)
        {
            // The current-user pass always uses the key without Wow6432Node\, e.g.
            // SOFTWARE\Wow6432Node\X\R20.0 becomes SOFTWARE\X\R20.0.
            if (keyName.Contains("Wow6432Node"))
            {
                doAllprofilesAdmin(keyName.Replace("Wow6432Node\\", ""));
            }
            else
            {
                doAllprofilesAdmin(keyName);
            }

            // Every subkey of HKEY_USERS is a loaded hive, named by a SID, .DEFAULT or a _Classes
            // suffix.
            string[] names = Registry.Users.GetSubKeyNames();

            // With no hives there is nothing to rewrite or unload.
            if (names.Length == 0) return;

            foreach (String s in names)
            {
              
                // A hive without this product's Profiles key yields null and is skipped.
                String[] profiles = RFunct.ReadSubKeys(Registry.Users, s + "\\" + keyName + "\\Profiles");

                // Both branches end up reading Profiles from the key without Wow6432Node, matching
                // the current-user pass.
                if (!keyName.Contains("Wow6432Node"))
                {
                    if (profiles != null) doAllprofilesLocalUsers(profiles, s, keyName);
                }

                if (keyName.Contains("Wow6432Node"))
                {
                    String[] nativeProfiles = RFunct.ReadSubKeys(Registry.Users, s + "\\" + keyName.Replace("Wow6432Node\\", "") + "\\Profiles");
                    if (nativeProfiles != null)
                    {
                        doAllprofilesLocalUsers(nativeProfiles, s, keyName.Replace("Wow6432Node\\", ""));
                    }
                }
                // The return code is not examined, so a hive that cannot be unloaded passes
                // silently.
                RegUnLoadKey(
                                                      HKEY_USERS,
                                                      s
                                                     );

            }
        }

        /// <summary>
        /// For the user hive named strUser, rewrites each profile in list. Vars.IxdeRopath goes
        /// to the front of the search path, and to TRUSTEDPATHS on newer releases; outside Install
        /// mode it also copies .dwt templates, Repair creates the plot style folder and UnInstall
        /// removes BRAND.ctb from it. Every key is
        /// relative to HKEY_USERS, e.g. &lt;sid&gt;\SOFTWARE\X\R20.0\Profiles\&lt;name&gt;\General.
        /// </summary>
        private static void doAllprofilesLocalUsers(String[] list, String strUser, String keyName)
        {
            string regStr;
            string keyAcad;
            string tPath = string.Empty;
            string pPath = string.Empty;

            if (keyName.Contains("LT"))
            {
                string keyFixedProfile = strUser + "\\" + keyName + @"\FixedProfile\General";
                if (Vars.Mode != InstallMode.Install)
                {
                }
            }

            foreach (String subKey in list)
            {
                // Most products keep path settings in the profile's General subkey; the progecad
                // and zwcad branches switch to Config.
                keyAcad = strUser + "\\" + keyName + @"\Profiles\" + subKey + @"\General";

                if (keyName.ToLower().Contains("progecad"))
                {
                    keyAcad = strUser + "\\" + keyName + @"\Profiles\" + subKey + @"\Config";
                    tPath = RFunct.ReadValue(Registry.Users, keyAcad, "TEMPLATESPATH");
                    pPath = RFunct.ReadValue(Registry.Users, keyAcad, "PRINTSTYLEPATH");
                    // Each of these five values is rewritten the same way. A value that does not
                    // exist makes Split throw on null, and the empty catch skips just that value.
                    String[] regStrings = { "Blocks", "Menu", "SRCHPATH", "BLOCKSPATH", "MENUPATH" };

                    foreach (String reg in regStrings)
                    {
                        regStr = reg;
                        try

                        {
                            string curValue = RFunct.ReadValue(Registry.Users, keyAcad, regStr);
                            string[] xList = curValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            string tPathNew = "";
                            foreach (string x in xList)
                            {
                                // Entries naming the brand caption, compared case-insensitively,
                                // are dropped before the product folder is put in front. A folder
                                // containing the caption is therefore replaced rather than
                                // repeated on a later run.
                                if (!x.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                                {
                                     tPathNew = tPathNew + ";" + x;
                                }
                            }

                            tPathNew = Vars.IxdeRopath + tPathNew;

                            if (tPathNew.StartsWith(";"))
                                tPathNew = tPathNew.Substring(1);

                            RFunct.WriteValue(Registry.Users, keyAcad, regStr, tPathNew);
                            LogBL.WriteLog("doAllprofilesLocalUsers writing registry " + Registry.Users + " " + keyAcad + " " + regStr + " " + tPathNew);
                        }
                        catch
                        { }
                    }
                }
                else
                {
                    // For LT profiles the template path always comes from General\TemplatePath.
                    tPath = RFunct.ReadValue(Registry.Users, keyAcad, "TemplatePath");
                    if (keyName.Contains("LT"))
                    {
                        // LT profiles keep their search path in the Support value of General.
                        regStr = "Support";
                        string keyMenus = strUser + "\\" + keyName + @"\Profiles\" + subKey + @"\Menus";
                        string value = "Pop6";

                        // The Pop6 menu slot is set back to ACADLT pop6 on UnInstall and to the
                        // product's menu in every other mode.
                        if (Vars.Mode == InstallMode.UnInstall)
                            RFunct.WriteValue(Registry.Users, keyMenus, value, "ACADLT pop6");
                        else
                            RFunct.WriteValue(Registry.Users, keyMenus, value, "brandd POP1");
                        pPath = RFunct.ReadValue(Registry.Users, keyAcad, "PrinterStyleSheetDir");

                    }
                    else
                    {
                        // zwcad profiles are read from Config, with ZWCAD as the search path value
                        // and Template and PLSTYDIR as template and plot style folders. Others use
                        // ACAD, TemplatePath and PrinterStyleSheetDir under General.
                        if (keyName.ToLower().Contains("zwcad"))
                            regStr = "ZWCAD";
                        else
                            regStr = "ACAD";

                        if (keyName.ToLower().Contains("zwcad"))
                        {
                            keyAcad = strUser + "\\" + keyName + @"\Profiles\" + subKey + @"\Config";
                            regStr = "ZWCAD";
                            tPath = RFunct.ReadValue(Registry.Users, keyAcad, "Template");
                            pPath = RFunct.ReadValue(Registry.Users, keyAcad, "PLSTYDIR");
                        }
                        else
                        {
                            regStr = "ACAD";
                            tPath = RFunct.ReadValue(Registry.Users, keyAcad, "TemplatePath");
                            pPath = RFunct.ReadValue(Registry.Users, keyAcad, "PrinterStyleSheetDir");
                        }
                    }
                    try
                    {
                        // A missing value makes Split throw on null. The catch shows it and
                        // processing goes on with the trusted paths.
                        string curValue = RFunct.ReadValue(Registry.Users, keyAcad, regStr);
                        string[] xList = curValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        string tPathNew = "";
                        string tPathTemp = "";

                        foreach (string x in xList)
                        {
                            tPathTemp = x;
                            // Paths under a user profile are made portable, e.g.
                            // C:\Users\ann\appdata\roaming\X becomes
                            // %USERPROFILE%\appdata\roaming\X. Both tests are case-sensitive, so
                            // AppData is left as is. An entry with appdata but no \appdata\
                            // segment makes Substring throw and stops the rewrite of this value.
                            if (tPathTemp.Contains("appdata"))
                            {
                                tPathTemp = "%USERPROFILE%" + tPathTemp.Substring(tPathTemp.IndexOf(@"\appdata\"));
                            }

                            if (!tPathTemp.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                            {
                                tPathNew = tPathNew + ";" + tPathTemp;
                            }
                        }

                        // Example: with IxdeRopath D:\P, caption Brand and value
                        // C:\Brand\old;C:\A, the filter leaves ;C:\A and the result is D:\P;C:\A.
                        // A leading ';' is removed once below.
                        tPathNew = Vars.IxdeRopath + tPathNew;

                        if (tPathNew.StartsWith(";"))
                            tPathNew = tPathNew.Substring(1);

                        RFunct.WriteValue(Registry.Users, keyAcad, regStr, tPathNew);
                        LogBL.WriteLog("doAllprofilesLocalUsers writing registry " + Registry.Users + " " + keyAcad + " " + regStr + " " + tPathNew);
                    }
                    catch (Exception ex)
                    {
                        // Unlike doAllprofilesAdmin, failures here show a message box with the
                        // stack trace, one per failing profile.
                        MessageBox.Show(ex.Message + " " + ex.StackTrace, Vars.brandcaption);
                    }

                    // Releases R19.1 through R26, matched as text in the lowercased key, also get
                    // the product folder in the TRUSTEDPATHS variable.
                    if (keyName.ToLower().Contains("r19.1") || keyName.ToLower().Contains("r20") || keyName.ToLower().Contains("r21") || keyName.ToLower().Contains("r22") || keyName.ToLower().Contains("r23") || keyName.ToLower().Contains("r24") || keyName.ToLower().Contains("r25") || keyName.ToLower().Contains("r26"))
                    {
                        keyAcad = strUser + "\\" + keyName + @"\Profiles\" + subKey + @"\Variables";
                        try
                        {
                            string[] xList;

                            string trustedPaths = RFunct.ReadValue(Registry.Users, keyAcad, "TRUSTEDPATHS");
                            // When the profile has no TRUSTEDPATHS value yet, it is created with
                            // just the product folder.
                            if (trustedPaths == null)
                            {
                                RFunct.WriteValue(Registry.Users, keyAcad, "TRUSTEDPATHS", Vars.IxdeRopath);
                            }
                            else
                            {
                                // Same rewrite as the search path: appdata entries made portable,
                                // brand entries dropped, product folder put first.
                                xList = trustedPaths.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                string tPathNew = "";
                                string tPathTemp = "";
                                foreach (string x in xList)
                                {
                                    tPathTemp = x;
                                    if (tPathTemp.Contains("appdata"))
                                    {
                                        tPathTemp = "%USERPROFILE%" + tPathTemp.Substring(tPathTemp.IndexOf(@"\appdata\"));
                                    }
                                    if (!tPathTemp.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                                    {
                                        tPathNew = tPathNew + ";" + tPathTemp;
                                    }
                                }
                                tPathNew = Vars.IxdeRopath + tPathNew;

                                if (tPathNew.StartsWith(";"))
                                    tPathNew = tPathNew.Substring(1);


                                RFunct.WriteValue(Registry.Users, keyAcad, "TRUSTEDPATHS", tPathNew);
                                LogBL.WriteLog("doAllprofilesLocalUsers writing registry TRUSTEDPATHS" + Registry.Users + " " + keyAcad + " " + regStr + " " + tPathNew);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + " " + ex.StackTrace, Vars.brandcaption);
                        }
                    }
                }

                // Runs in Repair and UnInstall modes only. A null tPath passes this test, fails
                // inside the try, and the copy is skipped.
                if ((tPath != string.Empty) && (Vars.Mode != InstallMode.Install))
                {
                    // Seems to default to SYSTEM local user account's variable without the line below
                    try
                    {
                        // WMI reports the interactively logged-on user as DOMAIN\name, which can
                        // differ from the account this process runs under.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                        ManagementObjectCollection loggedOnUsers = searcher.Get();
                        string user = (string)loggedOnUsers.Cast<ManagementBaseObject>().First()["UserName"];
                        // With nobody logged on, UserName is null and Split throws, so the empty
                        // catch skips the copy.
                        string newPath = tPath.Split(':')[0] + @":\users\" + user.Split('\\')[1];

                        tPath = tPath.ToLower().Replace(tPath.Split(':')[0].ToLower() + @":\users\" + Environment.UserName.ToLower(), newPath.ToLower());


                        // Both templates are copied from the product folder only if present,
                        // creating the target folder first and overwriting existing copies.
                        FileInfo fi = new FileInfo(Vars.IxdeRopath + "\\IxdeRo.dwt");
                        FileInfo fi2 = new FileInfo(tPath + "\\IxdeRo.dwt");

                        if (fi.Exists)
                        {
                            if (!fi2.Directory.Exists)
                            {
                                fi2.Directory.Create();
                            }
                            fi.CopyTo(fi2.FullName, true);
                        }


                        fi = new FileInfo(Vars.IxdeRopath + "\\IxdeRoBRAND.dwt");
                        fi2 = new FileInfo(tPath + "\\IxdeRoBRAND.dwt");

                        if (fi.Exists)
                        {
                            if (!fi2.Directory.Exists)
                            {
                                fi2.Directory.Create();
                            }
                            fi.CopyTo(fi2.FullName, true);
                        }
                    }
                    catch
                    { }
                }

                // In Repair mode only the folder meant for BRAND.ctb is created, from the
                // first ';' entry. For example, C:\Styles;D:\More gives C:\Styles; no .ctb file is
                // written here.
                if ((pPath != null) && (pPath != string.Empty) && (Vars.Mode == InstallMode.Repair))
                {
                    try
                    {
                        LogBL.WriteLog(pPath);
                        // Print setting ctb file
                        string[] xList = pPath.Split(new char[] { ';' });
                        if (xList.Length > 0)
                        {
                            string plotStylePath = xList[0];
                            FileInfo fi2 = new FileInfo(plotStylePath + "\\BRAND.ctb");

                            if (!fi2.Directory.Exists)
                            {
                                fi2.Directory.Create();
                            }

                        }

                    }
                    catch
                    { }
                }
                else if ((pPath != null) && (pPath != string.Empty) && (Vars.Mode == InstallMode.UnInstall))
                {
                    try
                    {
                        LogBL.WriteLog(pPath);
                        string[] xList = pPath.Split(new char[] { ';' });
                        if (xList.Length > 0)
                        {
                            string plotStylePath = xList[0];
                            FileInfo fi2 = new FileInfo(plotStylePath + "\\BRAND.ctb");

                            // Deletes the style sheet only when present, so a missing file is not
                            // an error.
                            if (fi2.Exists) File.Delete(fi2.FullName);

                        }
                    }
                    catch
                    { }
                }
            }

        }

        /// <summary>
        /// Does for HKEY_CURRENT_USER what doAllprofilesLocalUsers does for one hive, with keys
        /// relative to that root. Every failure is swallowed without a message, and the template
        /// path uses only its first ';' entry.
        /// </summary>
        private static void doAllprofilesAdmin(String keyName)
        {
            // A product with no Profiles key for the current user leaves everything untouched.
            String[] list = RFunct.ReadSubKeys(Registry.CurrentUser, keyName + @"\Profiles");
            if (list == null) return;

            string regStr;
            string keyAcad;
            string tPath;
            string pPath = string.Empty;
            string trustedPaths;

            if (keyName.Contains("LT"))
            {
                string keyFixedProfile = keyName + @"\FixedProfile\General";
                if (Vars.Mode != InstallMode.Install)
                {
                }
            }

            foreach (string subKey in list)
            {
                keyAcad = keyName + @"\Profiles\" + subKey + @"\General";

                if (keyName.ToLower().Contains("progecad"))
                {
                    keyAcad = keyName + @"\Profiles\" + subKey + @"\Config";
                    tPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "TEMPLATESPATH");
                    pPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "PRINTSTYLEPATH");
                    // Missing values among these five throw on Split and are skipped by the empty
                    // catch, leaving the others rewritten.
                    String[] regStrings = { "Blocks", "Menu", "SRCHPATH", "BLOCKSPATH", "MENUPATH" };

                    foreach (String reg in regStrings)
                    {
                        regStr = reg;
                        try

                        {
                            string curValue = RFunct.ReadValue(Registry.CurrentUser, keyAcad, regStr);
                            string[] xList = curValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            string tPathNew = "";
                            foreach (string x in xList)
                            {
                                if (!x.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                                {
                                    tPathNew = tPathNew + ";" + x;
                                }
                            }

                            tPathNew = Vars.IxdeRopath + tPathNew;

                            if (tPathNew.StartsWith(";"))
                                tPathNew = tPathNew.Substring(1);

                            RFunct.WriteValue(Registry.CurrentUser, keyAcad, regStr, tPathNew);
                            LogBL.WriteLog("doAllprofilesAdmin writing registry " + Registry.CurrentUser + " " + keyAcad + " " + regStr + " " + tPathNew);
                        }
                        catch
                        { }
                        
                    }
                }
                else
                {
                    // Read here for LT profiles; the branches below re-read both for zwcad and
                    // other products.
                    tPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "TemplatePath");
                    pPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "PrinterStyleSheetDir");
                    if (keyName.Contains("LT"))
                    {
                        regStr = "Support";
                        string keyMenus = keyName + @"\Profiles\" + subKey + @"\Menus";
                        string value = "Pop6";

                        // The Pop6 menu slot gets ACADLT pop6 back on UnInstall and the product's
                        // menu otherwise.
                        if (Vars.Mode == InstallMode.UnInstall)
                            RFunct.WriteValue(Registry.CurrentUser, keyMenus, value, "ACADLT pop6");
                        else
                            RFunct.WriteValue(Registry.CurrentUser, keyMenus, value, "brandd POP1");
                        pPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "PrinterStyleSheetDir");
                    }
                    else
                    {
                        if (keyName.ToLower().Contains("zwcad"))
                            regStr = "ZWCAD";
                        else
                            regStr = "ACAD";

                        if (keyName.ToLower().Contains("zwcad"))
                        {
                            keyAcad = keyName + @"\Profiles\" + subKey + @"\Config";
                            regStr = "ZWCAD";
                            tPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "Template");
                            pPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "PLSTYDIR");
                        }
                        else
                        {
                            regStr = "ACAD";
                            tPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "TemplatePath");
                            pPath = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "PrinterStyleSheetDir");
                        }
                    }

                    try
                    {
                        // Same rewrite as in doAllprofilesLocalUsers: appdata entries become
                        // %USERPROFILE% paths, brand entries are dropped, and Vars.IxdeRopath
                        // goes first.
                        string curValue = RFunct.ReadValue(Registry.CurrentUser, keyAcad, regStr);
                        string[] xList = curValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        string tPathNew = "";
                        string tPathTemp = "";
                        foreach (string x in xList)
                        {
                            tPathTemp = x;
                            if (tPathTemp.Contains("appdata"))
                            {
                                tPathTemp = "%USERPROFILE%" + tPathTemp.Substring(tPathTemp.IndexOf(@"\appdata\"));
                            }

                            if (!tPathTemp.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                            {
                                tPathNew = tPathNew + ";" + tPathTemp;
                            }
                        }

                        tPathNew = Vars.IxdeRopath + tPathNew;

                        if (tPathNew.StartsWith(";"))
                            tPathNew = tPathNew.Substring(1);

                        RFunct.WriteValue(Registry.CurrentUser, keyAcad, regStr, tPathNew);
                        LogBL.WriteLog("doAllprofilesAdmin writing registry " + Registry.CurrentUser + " " + keyAcad + " " + regStr + " " + tPathNew);
                    }
                    catch
                    { }

                    // Only releases R19.1 through R26 have their TRUSTEDPATHS variable updated.
                    if (keyName.ToLower().Contains("r19.1") || keyName.ToLower().Contains("r20") || keyName.ToLower().Contains("r21") || keyName.ToLower().Contains("r22") || keyName.ToLower().Contains("r23") || keyName.ToLower().Contains("r24") || keyName.ToLower().Contains("r25") || keyName.ToLower().Contains("r26"))
                    {
                        keyAcad = keyName + @"\Profiles\" + subKey + @"\Variables";
                        try
                        {
                            string[] xList;

                            trustedPaths = RFunct.ReadValue(Registry.CurrentUser, keyAcad, "TRUSTEDPATHS");
                            if (trustedPaths == null)
                            {
                                // Without an existing TRUSTEDPATHS value, the product folder
                                // becomes the whole value.
                                RFunct.WriteValue(Registry.CurrentUser, keyAcad, "TRUSTEDPATHS", Vars.IxdeRopath);
                            }
                            else
                            {
                                xList = trustedPaths.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                string tPathNew = "";
                                string tPathTemp = "";
                                foreach (string x in xList)
                                {
                                    tPathTemp = x;
                                    if (tPathTemp.Contains("appdata"))
                                    {
                                        tPathTemp = "%USERPROFILE%" + tPathTemp.Substring(tPathTemp.IndexOf(@"\appdata\"));
                                    }
                                    if (!tPathTemp.ToUpper().Contains(Vars.brandcaption.ToUpper()))
                                    {
                                        tPathNew = tPathNew + ";" + tPathTemp;
                                    }
                                }
                                tPathNew = Vars.IxdeRopath + tPathNew;

                                if (tPathNew.StartsWith(";"))
                                    tPathNew = tPathNew.Substring(1);

                                RFunct.WriteValue(Registry.CurrentUser, keyAcad, "TRUSTEDPATHS", tPathNew);
                                LogBL.WriteLog("doAllprofilesAdmin writing registry TRUSTEDPATHS" + Registry.CurrentUser + " " + keyAcad + " " + regStr + " " + tPathNew);
                            }
                        }
                        catch
                        { }
                    }
                }

                if ((tPath != string.Empty) && (Vars.Mode != InstallMode.Install))
                {
                    // Seems to default to SYSTEM local user account's variable without the line below
                    try
                    {
                        // It only take the first entry in case there are more
                        string[] xList = tPath.Split(new char[] { ';' });
                        // Split always returns at least one element, so this check always passes;
                        // a value like C:\T;D:\U uses C:\T.
                        if (xList.Length > 0)
                        {
                            tPath = xList[0];
                            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                            ManagementObjectCollection loggedOnUsers = searcher.Get();
                            // With nobody logged on, UserName is null and the Split below throws,
                            // so no template is copied.
                            string user = (string)loggedOnUsers.Cast<ManagementBaseObject>().First()["UserName"];
                            string newPath = tPath.Split(':')[0] + @":\users\" + user.Split('\\')[1];

                            tPath = tPath.ToLower().Replace(tPath.Split(':')[0].ToLower() + @":\users\" + Environment.UserName.ToLower(), newPath.ToLower());


                            // Each template is copied only when it exists in the product folder;
                            // the target folder is created if needed and existing files are
                            // overwritten.
                            FileInfo fi = new FileInfo(Vars.IxdeRopath + "\\IxdeRo.dwt");
                            FileInfo fi2 = new FileInfo(tPath + "\\IxdeRo.dwt");

                            if (fi.Exists)
                            {
                                if (!fi2.Directory.Exists)
                                {
                                    fi2.Directory.Create();
                                }

                                fi.CopyTo(fi2.FullName, true);

                            }


                            fi = new FileInfo(Vars.IxdeRopath + "\\IxdeRoBRAND.dwt");
                            fi2 = new FileInfo(tPath + "\\IxdeRoBRAND.dwt");

                            if (fi.Exists)
                            {
                                if (!fi2.Directory.Exists)
                                {
                                    fi2.Directory.Create();
                                }
                                fi.CopyTo(fi2.FullName, true);
                            }
                        }
                    }
                    catch
                    { }
                }

                // In Repair mode only the folder for BRAND.ctb is created, from the
                // first plot style entry.
                if ((pPath != null) && (pPath != string.Empty) && (Vars.Mode == InstallMode.Repair))
                {
                    try
                    {
                        LogBL.WriteLog(pPath);
                        // Print setting ctb file
                        string[] xList = pPath.Split(new char[] { ';' });
                        if (xList.Length > 0)
                        {
                            string plotStylePath = xList[0];
                            FileInfo fi2 = new FileInfo(plotStylePath + "\\BRAND.ctb");

                            if (!fi2.Directory.Exists)
                            {
                                fi2.Directory.Create();
                            }
                        }
                    }
                    catch
                    { }
                }
                else if ((pPath != null) && (pPath != string.Empty) && (Vars.Mode == InstallMode.UnInstall))
                {
                    try
                    {
                        LogBL.WriteLog(pPath);
                        string[] xList = pPath.Split(new char[] { ';' });
                        if (xList.Length > 0)
                        {
                            string plotStylePath = xList[0];
                            FileInfo fi2 = new FileInfo(plotStylePath + "\\BRAND.ctb");

                            // Removes BRAND.ctb from the first plot style folder only when the
                            // file exists.
                            if (fi2.Exists) File.Delete(fi2.FullName);
                        }

                    }
                    catch
                    { }
                }
            }
        }
    }
}
