/*
 * Feeds an Android expandable list from a list of groups, each with a Title and its Values. The
 * list view asks for counts, ids and views. Each view is a plain TextView, with the title in bold
 * and the values in the normal font. GetGroup and GetChild return null because views are built
 * straight from the groups. The group list is held by reference and is not copied.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Synovia.MaintenanceTool.Dialogs
{
    /// <summary>
    /// Shows expandable list groups: the group titles in bold, their texts beneath.
    /// </summary>
    public class ExpandableListAdapter : BaseExpandableListAdapter
    {
        private readonly Activity activity;
        private readonly List<ExpandableListGroup> groups;

        public ExpandableListAdapter(Activity activity, List<ExpandableListGroup> groups)
        {
            this.activity = activity;
            this.groups = groups;
        }

        public override int GroupCount => groups.Count;

        /// <summary>
        /// Ids are positions, so an id is stable only while the groups keep their order.
        /// </summary>
        public override bool HasStableIds => true;

        /// <summary>
        /// Child count comes from the group's Values list; an out-of-range position throws.
        /// </summary>
        public override int GetChildrenCount(int groupPosition) => groups[groupPosition].Values.Count;

        public override Java.Lang.Object GetGroup(int groupPosition) => null;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => null;

        public override long GetGroupId(int groupPosition) => groupPosition;

        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // Reuses a recycled view when it is a TextView; otherwise it creates a new one for
            // this activity.
            var view = convertView as TextView ?? new TextView(activity);
            view.SetText(groups[groupPosition].Title, TextView.BufferType.Normal);
            // The typeface comes from DialogService's shared static, so all group titles share one
            // font.
            view.SetTypeface(DialogService.BoldFont, TypefaceStyle.Normal);
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(activity);
            view.SetText(groups[groupPosition].Values[childPosition], TextView.BufferType.Normal);
            view.SetTypeface(DialogService.NormalFont, TypefaceStyle.Normal);
            return view;
        }

        /// <summary>
        /// Children only show text, so taps on them select nothing.
        /// </summary>
        public override bool IsChildSelectable(int groupPosition, int childPosition) => false;
    }
}
