using System;
using IxvoVia.Class;

namespace IxvoVia
{
    /// <summary>
    /// IxvoVia.exe &lt;Install|Repair|UnInstall&gt; &lt;product folder&gt; &lt;brand caption&gt;
    /// [&lt;repair folder&gt; &lt;list name&gt;]: finds the installed products, then runs the pass on each.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Vars.Mode = (InstallMode)Enum.Parse(typeof(InstallMode), args[0]);
            Vars.IxdeRopath = args[1];
            Vars.brandcaption = args[2];
            if (args.Length > 4)
            {
                Vars.RepairPath = args[3];
                Vars.brandfilename = args[4];
            }

            Regfun regfun = new Regfun();
            regfun.DoReg();
            foreach (String[] acad in Vars.acadList)
            {
                if (Vars.Mode == InstallMode.UnInstall)
                    regfun.doUnInstall(acad[1], acad[2]);
                else
                    regfun.doInstall(acad[1], acad[2]);
            }
        }
    }
}
