// Stand-in for the ModMenu mod: it keeps each entry for the host to list and set.

namespace ModMenu
{
    public static class MenuApi
    {
        public class Entry
        {
            public string Label, Description;
            public Func<bool> Get;
            public Func<bool, string> Set;
            public Func<string> NotApplicable;
        }

        public static readonly List<Entry> Entries = new();

        public static void Toggle(string section, string label, Func<bool> get, Func<bool, string> set,
            Func<string> notApplicable = null, string description = null) =>
            Entries.Add(new Entry { Label = label, Get = get, Set = set, NotApplicable = notApplicable, Description = description });
    }
}
