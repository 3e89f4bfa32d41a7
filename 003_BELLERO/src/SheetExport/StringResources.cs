// Stand-in for the product's hidden string table. The real table is not decoded
// and no text is put in its place: each id gives a distinct opaque token, "#" followed by the id,
// so lookups and dictionaries keyed by these strings still work. Whatever rests on the real text
// (pipe names, resource names, message and log texts, error prefixes) does not.
namespace SheetExport
{
    internal static class StringResources
    {
        internal static string GetResourceString(int id)
        {
            return "#" + id;
        }
    }
}
