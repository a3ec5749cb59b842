namespace IxvoVia.Class
{
    /// <summary>
    /// The pass the program runs, given as its first argument; Regfun compares Vars.Mode
    /// with it to choose the file steps.
    /// </summary>
    public enum InstallMode
    {
        Install,
        Repair,
        UnInstall
    }
}
