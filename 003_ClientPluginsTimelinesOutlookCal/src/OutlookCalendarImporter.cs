/*
 * Reads appointments from Outlook through late-bound COM reflection and turns them into
 * activities, and lists the calendar folders a user can choose from. GetEvents attaches to a
 * running Outlook or starts one, builds one group per Outlook category, then for each configured
 * calendar restricts its items to the requested range and walks them with GetFirst/GetNext,
 * creating an activity for each overlapping item, clipped to from..to. GetAllCalendarFolders
 * starts Outlook and hands the root folder collection to the recursive AddCalendarFolders. Every
 * member access goes through CallMethod, and COM objects are released with
 * Marshal.ReleaseComObject once the loops are done with them.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Activity = Finkit.ManicTime.Plugins.Activities.Activity;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns the activities of the given calendars that overlap from..to; useCategories picks
        /// whether activities are grouped by Outlook category or by their own title, and the two
        /// factories supply blank host groups and activities.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
        {
            // Declared outside the try so the finally block can release whatever instance was
            // obtained, and skip the release if none was.
            object outlookApp = null;
            try
            {
                try
                {
                    try
                    {
                        outlookApp = Marshal.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        // Only a FileNotFoundException whose message mentions the COM class
                        // factory is retried once after logging; any other one propagates to the
                        // caller.
                        if (!e.Message.Contains("Retrieving the COM class factory for component"))
                            throw;
                        Log.Info(e);
                        outlookApp = Marshal.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    Log.Info(e);
                    outlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                var session = CallMethod(outlookApp, ResourceStrings.LookupString(19482), BindingFlags.GetProperty);

                List<Activity> activities = new List<Activity>();

                OutlookGroups outlookGroups = new OutlookGroups();

                var mapiNamespace = CallMethod(outlookApp, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
                // Category groups are optional: a COMException while reading them is swallowed,
                // leaving outlookGroups with whatever was added before the failure.
                try
                {
                    var collection = (IEnumerable)CallMethod(mapiNamespace, ResourceStrings.LookupString(19456), BindingFlags.GetProperty);
                    foreach (var node in collection)
                    {
                        var singleGroup = getNewGroup();
                        // The category name serves as display, local and source name, so
                        // GetGroup(category) can later find the group by that name.
                        singleGroup.SetDisplayName(CallMethod(node, "Name", BindingFlags.GetProperty).ToString());
                        singleGroup.SetLocalName(singleGroup.GetDisplayName());
                        singleGroup.SetColor(OutlookGroups.MapOutlookColorToColor((int)CallMethod(node, "Color", BindingFlags.GetProperty)));
                        singleGroup.SetSourceName(singleGroup.GetDisplayName());
                        outlookGroups.Add(singleGroup);
                    }
                    Marshal.ReleaseComObject(collection);
                }
                catch (COMException)
                {
                }

                // Outlook Restrict filter for items that overlap the range: an item starting at or
                // before `to` and ending at or after `from`; both dates are formatted with the
                // current culture's "g" short date/time pattern.
                string filter = "[Start] <= \"" + to.ToString("g") + "\" AND [End] >= \"" + from.ToString("g") + "\"";

                foreach (var outlookCalendar in outlookCalendars)
                {
                    // Calendars without an id read the namespace's default folder; the rest are
                    // looked up by entry id through the session.
                    var calendar = outlookCalendar.OutlookCalendarId == null
                        ? CallMethod(mapiNamespace, "GetDefaultFolder", BindingFlags.InvokeMethod, 9)
                        : CallMethod(session, "GetFolderFromID", BindingFlags.InvokeMethod,
                            outlookCalendar.OutlookCalendarId);

                    var items = CallMethod(calendar, "Items", BindingFlags.InvokeMethod);

                    // Each calendar gets its own group carrying the configured name and color,
                    // with the calendar id as source name; it is handed to outlookGroups as its
                    // default before this calendar's items are read.
                    Group group = getNewGroup();
                    group.SetColor(outlookCalendar.Color);
                    group.SetDisplayName(outlookCalendar.Name);
                    group.SetLocalName(group.GetDisplayName());
                    group.SetSourceName(outlookCalendar.OutlookCalendarId);
                    outlookGroups.SetDefaultGroup(group);

                    CallMethod(items, ResourceStrings.LookupString(19565), BindingFlags.InvokeMethod, ResourceStrings.LookupString(19558), false);
                    // Recurrences must be switched on before Restrict so that recurring series
                    // come back as individual occurrences in the restricted set.
                    CallMethod(items, "IncludeRecurrences", BindingFlags.SetProperty, true);
                    var restrictedItems = CallMethod(items, "Restrict", BindingFlags.InvokeMethod, filter);

                    object item = CallMethod(restrictedItems, "GetFirst", BindingFlags.InvokeMethod);
                    // Created per calendar, so the same title in two calendars yields two separate
                    // groups.
                    var groupsByTitle = new Dictionary<string, Group>();
                    while (item != null)
                    {
                        DateTime start = (DateTime)CallMethod(item, ResourceStrings.LookupString(19891), BindingFlags.GetProperty);
                        DateTime end = (DateTime)CallMethod(item, ResourceStrings.LookupString(19893), BindingFlags.GetProperty);
                        bool isAllDayEvent = (bool)CallMethod(item, "AllDayEvent", BindingFlags.GetProperty);

                        // Items are rechecked after Restrict. An all-day item is kept only if it
                        // starts at or before `from`. A timed item must overlap the range and have
                        // positive length, so zero-length items are dropped.
                        if (isAllDayEvent
                            ? start.Ticks <= from.Ticks
                            : start <= to && end >= from && start < end)
                        {
                            string title = CallMethod(item, "Subject", BindingFlags.GetProperty).ToString();
                            string location = CallMethod(item, "location", BindingFlags.GetProperty).ToString();
                            string entryId = CallMethod(item, "EntryId", BindingFlags.GetProperty).ToString();
                            string body = CallMethod(item, "Body", BindingFlags.GetProperty).ToString();

                            var outlookActivity = getNewActivity();
                            outlookActivity.SetSourceName(entryId);
                            // The location is appended in parentheses when present, e.g. subject
                            // "Standup" at "Room 2" becomes "Standup (Room 2)".
                            outlookActivity.SetDisplayName(title +
                                                           (!string.IsNullOrEmpty(location)
                                                               ? " (" + location + ")"
                                                               : ""));
                            var category = CallMethod(item, ResourceStrings.LookupString(19456), BindingFlags.GetProperty).ToString();
                            if (useCategories)
                            {
                                outlookActivity.SetGroup(outlookGroups.GetGroup(category));
                            }
                            else
                            {
                                // Items with the same title share one group, keyed by the title's
                                // GetHashId, with a color derived from the title text.
                                var name = title;
                                if (!groupsByTitle.ContainsKey(name.GetHashId()))
                                {
                                    var singleGroup = getNewGroup();
                                    singleGroup.SetDisplayName(name);
                                    singleGroup.SetLocalName(singleGroup.GetDisplayName());
                                    singleGroup.SetColor(OutlookGroups.FromText(name));
                                    singleGroup.SetSourceName(name);
                                    groupsByTitle.Add(name.GetHashId(), singleGroup);
                                }

                                outlookActivity.SetGroup(groupsByTitle[name.GetHashId()]);
                            }

                            outlookActivity.Comment = body;
                            if (isAllDayEvent)
                            {
                                // All-day items are stretched to cover the whole requested range
                                // and are marked confirmed.
                                outlookActivity.StartTime = from;
                                outlookActivity.EndTime = to;
                                outlookActivity.Unconfirmed = false;
                            }
                            else
                            {
                                // Timed items are clipped to the range: a meeting from 8:00 to
                                // 10:00 read with from = 9:00 becomes 9:00 to 10:00.
                                outlookActivity.StartTime = from > start ? from : start;
                                outlookActivity.EndTime = to < end ? to : end;
                            }
                            activities.Add(outlookActivity);
                        }

                        // The current item is released before GetNext fetches the following one,
                        // so only one item reference is held at a time.
                        Marshal.ReleaseComObject(item);
                        item = CallMethod(restrictedItems, "GetNext", BindingFlags.InvokeMethod);
                    }

                    Marshal.ReleaseComObject(restrictedItems);
                    Marshal.ReleaseComObject(items);
                    Marshal.ReleaseComObject(calendar);
                }

                Marshal.ReleaseComObject(mapiNamespace);
                Marshal.ReleaseComObject(session);
                return activities.ToArray();
            }
            finally
            {
                // Runs on success and on exceptions alike, so the application object is released
                // whenever one was obtained.
                if (outlookApp != null)
                    Marshal.ReleaseComObject(outlookApp);
            }
        }

        /// <summary>
        /// Always creates an Outlook instance, without first trying to attach to a running one, and
        /// returns the calendar folders found under every root folder of the session.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outlookApp = null;
            try
            {
                outlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

                var session = CallMethod(outlookApp, ResourceStrings.LookupString(19482), BindingFlags.GetProperty);
                var folders = CallMethod(session, "Folders", BindingFlags.GetProperty);
                List<OutlookCalendarFolder> outlookCalendars = new List<OutlookCalendarFolder>();
                // The walk starts with an empty path at depth 0, the level of the root folders.
                AddCalendarFolders(outlookCalendars, "", folders, 0);
                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(folders);
                return outlookCalendars;
            }
            finally
            {
                if (outlookApp != null)
                    Marshal.ReleaseComObject(outlookApp);
            }
        }

        /// <summary>
        /// Adds calendar folders found among `folders` to outlookCalendars, naming each by its " \
        /// "-joined path from the root. It descends into calendar folders at any depth, and into
        /// any folder at depth 0 or 1, so calendars two levels below a root are still found, e.g.
        /// "Root \ Calendar \ Team".
        /// </summary>
        private static void AddCalendarFolders(List<OutlookCalendarFolder> outlookCalendars, string path, object folders, int depth)
        {
            object child = CallMethod(folders, "GetFirst", BindingFlags.InvokeMethod);
            while (child != null)
            {
                try
                {
                    var type = CallMethod(child, "DefaultItemType", BindingFlags.GetProperty);
                    var name = CallMethod(child, "Name", BindingFlags.GetProperty);
                    if ((int)type == 1)
                    {
                        // The folder represents a collection of Microsoft Outlook calendar items.
                        var entryId = CallMethod(child, "EntryId", BindingFlags.GetProperty);
                        outlookCalendars.Add(new OutlookCalendarFolder
                        {
                            Name = string.IsNullOrEmpty(path) ? name.ToString() : path + " \\ " + name,
                            Id = entryId.ToString()
                        });
                    }

                    object childFolders = CallMethod(child, "Folders", BindingFlags.GetProperty);
                    // Below depth 1, only calendar folders are searched further, which keeps the
                    // walk from entering every mail subfolder.
                    if ((int)type == 1 || depth <= 1)
                    {
                        AddCalendarFolders(outlookCalendars, string.IsNullOrEmpty(path) ? name.ToString() : path + " \\ " + name, childFolders, depth + 1);
                    }
                    Marshal.ReleaseComObject(childFolders);
                }
                catch (Exception e)
                {
                    Log.Info(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(child);
                    child = CallMethod(folders, "GetNext", BindingFlags.InvokeMethod);
                }
            }
        }

        /// <summary>
        /// Late-bound call through Type.InvokeMember with the default binder; the flags decide
        /// whether `name` is read as a property, set as a property or invoked as a method.
        /// </summary>
        private static object CallMethod(object target, string name, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }
    }
}
