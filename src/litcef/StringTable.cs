namespace litcef
{
    /// <summary>
    /// Reads the code's own strings, which an obfuscator hid in a table that is not part of this
    /// source: it holds none, so every id gives null.
    /// </summary>
    internal static class StringTable
    {
        internal static string G8e7e4SeYl(int id) => null;
    }
}
