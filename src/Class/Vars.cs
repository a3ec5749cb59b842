using System;
using System.Collections.Generic;

namespace IxvoVia.Class
{
    /// <summary>
    /// State shared by Program and Regfun. Program sets the mode and the strings from its
    /// arguments; DoReg fills the lists.
    /// </summary>
    public static class Vars
    {
        /// <summary>
        /// Installed products, each as name, install folder and registry key.
        /// </summary>
        public static List<String[]> acadList = new List<String[]>();
        /// <summary>
        /// Third-party applications, each as name with release, folder and registry key.
        /// </summary>
        public static List<String[]> thirdPartyList = new List<String[]>();
        /// <summary>
        /// The release text of each third-party application found.
        /// </summary>
        public static List<String> thirdPartyCheck = new List<String>();
        public static InstallMode Mode;
        public static String IxdeRopath;
        public static String brandcaption;
        public static String RepairPath;
        public static String brandfilename;
        public static String ProductToRepair;
        public static String RepairRegKey;
    }
}
