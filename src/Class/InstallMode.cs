namespace IxvoVia.Class
{
    /// <summary>
    /// The pass the program runs, given as its first argument; Regfun compares Vars.IsRepairMode
    /// with it to choose the file steps.
    /// </summary>
    public enum InstallMode
    {
        Install,
        Repair,
        UnInstall
    }
}
