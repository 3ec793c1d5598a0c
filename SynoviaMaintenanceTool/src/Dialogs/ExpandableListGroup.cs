using System.Collections.Generic;

namespace Synovia.MaintenanceTool.Dialogs
{
    /// <summary>
    /// A titled group of texts in an expandable list.
    /// </summary>
    public class ExpandableListGroup
    {
        public ExpandableListGroup(string title, IList<string> values)
        {
            Title = title;
            Values = values;
        }

        public string Title { get; }

        public IList<string> Values { get; }
    }
}
