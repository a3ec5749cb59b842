/*
 * Stand-in for advapi32.dll, which Mono has not: built as libadvapi32.so next to IxvoVia.exe.
 * Mono keeps each hive under HKEY_USERS in its own files, so no hive is loaded and there is
 * nothing to unload: RegUnLoadKey reports success.
 */
int RegUnLoadKey(unsigned int hKey, const void *lpSubKey)
{
    return 0;
}
