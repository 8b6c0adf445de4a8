/*
 * Loads one screen's XML definition into in-memory lists and answers lookups against them.
 * LoadUIDefinition must run first. It reads the root's header into a context and a behavior
 * record, then pages with their controls, views and layout elements, then tasks with their links,
 * services with segments and data items, publications, reports and extension entries. Later steps
 * read earlier ones: tasks and services take component names from the context, and each
 * publication's control type is looked up among pages already read. Most getters take indexes
 * returned by earlier lookups and hand back the stored objects, or arrays over them, and name
 * matches ignore case.
 */
namespace Norvano.VW.RT.Web.IEDK
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.UIMetaDataTypes;

    /// <summary>
    /// The design-time definition of one screen, read from
    /// &lt;folder&gt;\&lt;activity&gt;_&lt;ilbo&gt;.xml (file name in lower case). Page, control and
    /// layout names are kept in lower case; every lookup by name ignores case.
    /// </summary>
    [Serializable]
    public class UIMetaData
    {
        /// <summary>
        /// One page of the screen, holding its controls and layout elements in document order; the
        /// page and control indexes the getters take are positions in _pages and in Controls.
        /// </summary>
        [Serializable]
        private class Page
        {
            internal string Name;
            internal bool BaseArtifact;
            internal List<ControlAttributes> Controls = new List<ControlAttributes>();
            internal List<LayoutControlAttributes> LayoutControls = new List<LayoutControlAttributes>();
        }

        /// <summary>
        /// _context and _behavior stay null until LoadUIDefinition finds the file, and the getters
        /// return them as they are.
        /// </summary>
        private ILBOContext _context;
        private BehavioralAttributes _behavior;
        private List<Page> _pages = new List<Page>();
        /// <summary>
        /// _taskNames and _tasks are parallel lists: the name at index i belongs to the task at
        /// index i, which is how the task lookups and the linkIndex from
        /// GetSubscriberLinkAttributes find a task.
        /// </summary>
        private List<string> _taskNames = new List<string>();
        private List<TaskAttributes> _tasks = new List<TaskAttributes>();
        private List<ServiceAttributes> _services = new List<ServiceAttributes>();
        private List<PublisherDataAttributes> _publications = new List<PublisherDataAttributes>();
        private List<ReportAttributes> _reports = new List<ReportAttributes>();
        private UDSExtensionInfo[] _udsExtensions;
        private UDSEzeeViewInfo[] _udsEzeeViews;

        /// <summary>
        /// Reads the screen's file from folder; false when the screen has no file there.
        /// </summary>
        public bool LoadUIDefinition(string componentName, string activityName, string iLBOName, string folder)
        {
            // Only the file name is lower-cased, not the folder: activity "Sales" and ILBO "Main"
            // in folder "defs" give "defs\sales_main.xml".
            string path = string.Format("{0}\\{1}", folder, (activityName + "_" + iLBOName + ".xml").ToLowerInvariant());
            // A missing file reports false and leaves every field as it was; a file that is not
            // well-formed XML instead makes XDocument.Parse throw.
            if (!File.Exists(path))
            {
                return false;
            }

            XElement root = XDocument.Parse(File.ReadAllText(path)).Root;
            // The passed names are used only when the root lacks the matching attribute; the
            // default tab is lower-cased so it compares with page names, which are stored
            // lower-cased too.
            _context = new ILBOContext
            {
                ComponentName = Text(root, "component", componentName),
                ComponentDesc = Text(root, "componentdesc"),
                ActivityName = Text(root, "activity", activityName),
                ActivityDesc = Text(root, "activitydesc"),
                ILBOName = Text(root, "name", iLBOName),
                ILBODesc = Text(root, "desc"),
                DefaultTabName = Text(root, "defaulttab").ToLowerInvariant()
            };
            // A missing flag reads as false and a missing text as an empty string.
            _behavior = new BehavioralAttributes
            {
                InitService = Text(root, "init"),
                FetchService = Text(root, "fetch"),
                LinkPublished = Flag(root, "linkpublished"),
                InlineTab = Flag(root, "inlinetab"),
                AppStateControl = Text(root, "appstatecontrol"),
                ClientExtension = Flag(root, "clientextension")
            };

            foreach (XElement p in root.Elements("page"))
            {
                // Names are lower-cased at load, but lookups still go through Same, so callers may
                // pass any case.
                Page page = new Page { Name = Text(p, "name").ToLowerInvariant(), BaseArtifact = Flag(p, "base") };
                foreach (XElement c in p.Elements("control"))
                {
                    // An unknown type name makes Parse throw, and aliases that share a value parse
                    // to that value, so "multiLine" gives the same value as "Grid". A missing rows
                    // attribute gives 0.
                    ControlAttributes control = new ControlAttributes
                    {
                        ControlName = Text(c, "name").ToLowerInvariant(),
                        ControlType = Parse<CONTROLTYPE>(c, "type", "Edit"),
                        BaseArtifact = Flag(c, "base"),
                        RowCount = (int?)c.Attribute("rows") ?? 0
                    };
                    // Every view of every control is stored as a grid column, so one object serves
                    // GetViewDetails, GetColumnDetails and the enum and sync lookups. A missing
                    // visible attribute means visible, a view with no enum children gets an empty
                    // array, and SynchronizeView stays null without syncview.
                    control.Views.AddRange(c.Elements("view").Select(v => new GridColumnAttributes
                    {
                        ViewName = Text(v, "name"),
                        Visible = (bool?)v.Attribute("visible") ?? true,
                        DataType = Parse<DATATYPE>(v, "datatype", "ILB_CHAR"),
                        PrecisionValue = Text(v, "precision"),
                        HelpView = Text(v, "helpview"),
                        OnStateValue = Text(v, "on"),
                        OffStateValue = Text(v, "off"),
                        DefaultValue = Text(v, "default"),
                        ViewType = Parse<VIEWTYPE>(v, "viewtype", "VW_EDITBOX"),
                        LinkedView = Text(v, "linkedview"),
                        EnumValues = v.Elements("enum").Select(e => e.Value).ToArray(),
                        SynchronizeView = (string)v.Attribute("syncview")
                    }));
                    page.Controls.Add(control);
                }
                // Layout elements are kept apart from controls, so GetControlDetails never finds
                // them.
                page.LayoutControls.AddRange(p.Elements("layout").Select(l => new LayoutControlAttributes
                {
                    ControlName = Text(l, "name").ToLowerInvariant(),
                    ControlType = Parse<LAYOUTCONTROLTYPE>(l, "type", "Section"),
                    BaseArtifact = Flag(l, "base")
                }));
                _pages.Add(page);
            }

            // Tasks are read after the context because each link copies the parent component,
            // activity and ILBO names from it.
            foreach (XElement t in root.Elements("task"))
            {
                // link is null when the task has no link element; every link field then falls back
                // to "" or 0, and LinkData to null.
                XElement link = t.Element("link");
                // The name and the task are added in the same pass to keep the two lists in step.
                _taskNames.Add(Text(t, "name"));
                // rc and rm are lower-cased and split on ";" with empty parts dropped, and are
                // null when absent. LinkID is "" for a task without a link, so a lookup by ""
                // finds the first such task, whose LinkData is null. LinkData is an empty array
                // when a link has no data items.
                _tasks.Add(new TaskAttributes
                {
                    TaskType = Parse<TASKTYPE>(t, "type", "TRANS"),
                    ServiceName = Text(t, "service"),
                    LinkID = link == null ? string.Empty : Text(link, "id"),
                    PostHelpTask = Text(t, "posthelptask"),
                    PostLinkTask = Text(t, "postlinktask"),
                    ReportName = Text(t, "report"),
                    Data = new TaskDataAttributes
                    {
                        RCTaskData = List(t, "rc"),
                        RMTaskData = List(t, "rm"),
                        dirtyTabs = (string)t.Attribute("dirtytabs")
                    },
                    Link = new SubscriberLinkAttributes
                    {
                        LinkID = link == null ? string.Empty : Text(link, "id"),
                        ParentComponentName = _context.ComponentName,
                        ParentActivityName = _context.ActivityName,
                        ParentILBOName = _context.ILBOName,
                        ChildComponentName = link == null ? string.Empty : Text(link, "component"),
                        ChildActivityName = link == null ? string.Empty : Text(link, "activity"),
                        ChildILBOName = link == null ? string.Empty : Text(link, "ilbo"),
                        ChildActivityExtentionType = link == null ? 0 : (int?)link.Attribute("type") ?? 0
                    },
                    LinkData = link == null ? null : link.Elements("dataitem").Select(d => new SubscriberDataAttributes
                    {
                        DataItemName = Text(d, "name"),
                        FlowDirection = Parse<FLOWDIRECTION>(d, "flow", "TWOWAY"),
                        RetrieveMultiple = Flag(d, "multiple"),
                        ControlName = Text(d, "control").ToLowerInvariant(),
                        ViewName = Text(d, "view")
                    }).ToArray()
                });
            }

            // Services are read after the context, so a service without a component attribute
            // takes the screen's component.
            foreach (XElement s in root.Elements("service"))
            {
                ServiceAttributes service = new ServiceAttributes
                {
                    Name = Text(s, "name"),
                    ComponentName = Text(s, "component", _context.ComponentName),
                    BaseArtifact = Flag(s, "base"),
                    TransScope = (int?)s.Attribute("transscope") ?? 0
                };
                foreach (XElement g in s.Elements("segment"))
                {
                    // SeqNo defaults to the segment's 1-based position because the segment is
                    // added only after this: a third segment without seq gets Count 2 + 1 = 3.
                    SegmentAttributes segment = new SegmentAttributes
                    {
                        Name = Text(g, "name"),
                        SeqNo = (int?)g.Attribute("seq") ?? service.Segments.Count + 1,
                        MultiInstance = Flag(g, "multi"),
                        FlowDirection = Parse<FLOWDIRECTION>(g, "flow", "TWOWAY"),
                        bFilling = Flag(g, "filling")
                    };
                    // A data item without flow inherits its segment's direction; ToString may
                    // return either alias of a shared value, but both parse back to the same
                    // value. PropDI only records whether a property attribute exists, and without
                    // one PropName falls back to Visible.
                    segment.DataItems.AddRange(g.Elements("dataitem").Select(d => new DIAttributes
                    {
                        Name = Text(d, "name"),
                        ControlName = Text(d, "control").ToLowerInvariant(),
                        ViewName = Text(d, "view"),
                        FlowDirection = Parse<FLOWDIRECTION>(d, "flow", segment.FlowDirection.ToString()),
                        PrecisionType = Text(d, "precision"),
                        PropDI = d.Attribute("property") != null,
                        ElementType = Parse<ELEMENTTYPE>(d, "element", "CONTROL"),
                        PropType = Parse<DIPropertyType>(d, "propertytype", "Control"),
                        PropName = Parse<PropertyNames>(d, "property", "Visible")
                    }));
                    service.Segments.Add(segment);
                }
                // SegmentNames is built once all segments are added, in document order, and
                // GetServiceSegments returns this same array.
                service.SegmentNames = service.Segments.Select(g => g.Name).ToArray();
                _services.Add(service);
            }

            // Publications are direct children of the root and name their link by attribute,
            // unlike task links, which are child elements.
            _publications.AddRange(root.Elements("publish").Select(d => new PublisherDataAttributes
            {
                LinkID = Text(d, "link"),
                DataItemName = Text(d, "dataitem"),
                FlowDirection = Parse<FLOWDIRECTION>(d, "flow", "TWOWAY"),
                ControlName = Text(d, "control").ToLowerInvariant(),
                ViewName = Text(d, "view")
            }));
            // This loop must follow the page loop: each publication's control type is looked up
            // among the controls read above, and a name that matches no control gets Edit.
            foreach (PublisherDataAttributes publication in _publications)
            {
                int pageIndex, controlIndex;
                ControlAttributes control = GetControlDetails(publication.ControlName, out pageIndex, out controlIndex);
                publication.ControlType = control == null ? CONTROLTYPE.Edit : control.ControlType;
            }

            _reports.AddRange(root.Elements("report").Select(r => new ReportAttributes
            {
                Name = Text(r, "name"),
                RPTContext = Text(r, "context"),
                RPTType = Text(r, "type")
            }));
            // Only the number of matching elements carries over; each entry is a new empty object.
            _udsExtensions = root.Elements("udsextension").Select(e => new UDSExtensionInfo()).ToArray();
            _udsEzeeViews = root.Elements("ezeeview").Select(e => new UDSEzeeViewInfo()).ToArray();
            return true;
        }

        #region Screen

        public ILBOContext GetILBOContext()
        {
            return _context;
        }

        public BehavioralAttributes GetBehavioralAttributes()
        {
            return _behavior;
        }

        public UDSExtensionInfo[] GetUDSBaseExtensionInfo()
        {
            return _udsExtensions;
        }

        public UDSEzeeViewInfo[] GetUDSEzeeViewInfo()
        {
            return _udsEzeeViews;
        }

        #endregion

        #region Pages and controls

        public string[] GetPageNames()
        {
            // Names come out lower-cased and in document order; a name's position in this array is
            // the page index that other getters take.
            return _pages.Select(p => p.Name).ToArray();
        }

        /// <summary>Index of the page, or -1.</summary>
        public int LocatePage(string pageName)
        {
            // FindIndex returns the first match, so if two pages share a name, only the earlier
            // one can be found by name.
            return _pages.FindIndex(p => Same(p.Name, pageName));
        }

        public bool GetPageBaseArtifact(string pageName)
        {
            // pageName must name an existing page: otherwise LocatePage gives -1, and indexing the
            // list with -1 throws ArgumentOutOfRangeException.
            return _pages[LocatePage(pageName)].BaseArtifact;
        }

        /// <summary>Every control of every page.</summary>
        public ControlAttributes[] GetControls()
        {
            // Pages are walked in order, so page 0's controls come first; the elements are the
            // stored objects, not copies.
            return _pages.SelectMany(p => p.Controls).ToArray();
        }

        public ControlAttributes[] GetControls(int pageIndex)
        {
            // pageIndex comes from LocatePage or GetControlDetails; an index out of range throws.
            return _pages[pageIndex].Controls.ToArray();
        }

        /// <summary>Every layout element of every page.</summary>
        public LayoutControlAttributes[] GetLayoutControls()
        {
            return _pages.SelectMany(p => p.LayoutControls).ToArray();
        }

        public LayoutControlAttributes[] GetLayoutControls(int pageIndex)
        {
            return _pages[pageIndex].LayoutControls.ToArray();
        }

        public string[] GetControlNames()
        {
            // Names across all pages, lower-cased as loaded; a name used on two pages appears
            // twice.
            return GetControls().Select(c => c.ControlName).ToArray();
        }

        /// <summary>The controls of a page that are not base artifacts; null for an unknown page.</summary>
        public string[] GetNewControlNames(string pageName)
        {
            int pageIndex = LocatePage(pageName);
            return pageIndex < 0 ? null : _pages[pageIndex].Controls.Where(c => !c.BaseArtifact).Select(c => c.ControlName).ToArray();
        }

        /// <summary>The controls of a page and their number; null for an unknown page.</summary>
        public List<string> GetPageControlNames(string pageName, out int controlCount)
        {
            int pageIndex = LocatePage(pageName);
            List<string> names = pageIndex < 0 ? null : _pages[pageIndex].Controls.Select(c => c.ControlName).ToList();
            // controlCount is 0 for an unknown page, to match the null list.
            controlCount = names == null ? 0 : names.Count;
            return names;
        }

        /// <summary>The control and where it sits (page and control index); null when unknown.</summary>
        public ControlAttributes GetControlDetails(string controlName, out int pageIndex, out int controlIndex)
        {
            // Pages are searched in order and the first page holding the name wins, so a name
            // reused on two pages always resolves to the earlier one.
            for (pageIndex = 0; pageIndex < _pages.Count; pageIndex++)
            {
                controlIndex = _pages[pageIndex].Controls.FindIndex(c => Same(c.ControlName, controlName));
                if (controlIndex >= 0)
                {
                    return _pages[pageIndex].Controls[controlIndex];
                }
            }
            // Both indexes are -1 on a miss, including when no pages were loaded.
            pageIndex = controlIndex = -1;
            return null;
        }

        public ViewAttributes[] GetViewDetails(string controlName, CONTROLTYPE controlType, int pageIndex, int controlIndex)
        {
            // Returns every view of the control at the given indexes, as the base view type.
            return _pages[pageIndex].Controls[controlIndex].Views.ToArray();
        }

        /// <summary>The columns of a grid (Multiline, tree or pivot grid); null for any other control.</summary>
        public GridColumnAttributes[] GetColumnDetails(string controlName, int pageIndex, int controlIndex)
        {
            ControlAttributes control = _pages[pageIndex].Controls[controlIndex];
            // Grid, TreeGrid and PivotGrid pass; multiLine and RSGrid share Grid's value, so they
            // pass too.
            return control.ControlType == CONTROLTYPE.Grid || control.ControlType == CONTROLTYPE.TreeGrid || control.ControlType == CONTROLTYPE.PivotGrid
                ? control.Views.ToArray() : null;
        }

        public SynchronizeViewAttributes[] GetSynchronizeViewDetails(string controlName, CONTROLTYPE controlType, int pageIndex, int controlIndex)
        {
            // Only views that had a syncview attribute in the XML are included; an empty array
            // means there are none.
            return _pages[pageIndex].Controls[controlIndex].Views.Where(v => v.SynchronizeView != null)
                .Select(v => new SynchronizeViewAttributes { ViewName = v.ViewName, SynchronizeView = v.SynchronizeView }).ToArray();
        }

        /// <summary>The list values of a view (or grid column) of the control at the given place.</summary>
        public string[] GetEnumValues(string viewName, bool isControlView, int pageIndex, int controlIndex, int viewIndex)
        {
            // First throws InvalidOperationException when no view has that name; the array
            // returned is the stored one.
            return _pages[pageIndex].Controls[controlIndex].Views.First(v => Same(v.ViewName, viewName)).EnumValues;
        }

        #endregion

        #region Tasks and links

        /// <summary>Names of the tasks; null when the screen has none.</summary>
        public string[] GetTaskNames()
        {
            // The array is a copy of the names, in document order.
            return _taskNames.Count == 0 ? null : _taskNames.ToArray();
        }

        /// <summary>"1" when a TRANS or SUBMIT task exists, else "0".</summary>
        public string IsDataSavingTaskExist()
        {
            return _tasks.Any(t => t.TaskType == TASKTYPE.TRANS || t.TaskType == TASKTYPE.SUBMIT) ? "1" : "0";
        }

        /// <summary>The task, or null.</summary>
        public TaskAttributes GetTaskAttributes(string taskName)
        {
            int index = _taskNames.FindIndex(n => Same(n, taskName));
            // The index found in _taskNames selects the task from the parallel list; when two
            // tasks share a name, the first one wins.
            return index < 0 ? null : _tasks[index];
        }

        /// <summary>The task's render lists (shared, so dirtyTabs changes stay), or null.</summary>
        public TaskDataAttributes GetTaskDataAttributes(string taskName)
        {
            TaskAttributes task = GetTaskAttributes(taskName);
            return task == null ? null : task.Data;
        }

        /// <summary>The link a task follows (LinkID "" when none) and the task's index.</summary>
        public SubscriberLinkAttributes GetSubscriberLinkAttributes(string taskName, out int linkIndex)
        {
            linkIndex = _taskNames.FindIndex(n => Same(n, taskName));
            // An unknown task gets a new link object whose other fields are null, with linkIndex
            // -1; passing that -1 to GetSubscriberDataAttributes(linkID, linkIndex) would throw.
            return linkIndex < 0 ? new SubscriberLinkAttributes { LinkID = string.Empty } : _tasks[linkIndex].Link;
        }

        /// <summary>The data items of the link at linkIndex, or null.</summary>
        public SubscriberDataAttributes[] GetSubscriberDataAttributes(string linkID, int linkIndex)
        {
            TaskAttributes task = _tasks[linkIndex];
            // The link id is checked against the task at linkIndex, so a pair that does not match
            // returns null rather than another task's items.
            return Same(task.LinkID, linkID) ? task.LinkData : null;
        }

        /// <summary>The data items of the first task following the link, or null.</summary>
        public SubscriberDataAttributes[] GetSubscriberDataAttributes(string linkID)
        {
            // When several tasks share a link id, the one earliest in document order is used.
            TaskAttributes task = _tasks.FirstOrDefault(t => Same(t.LinkID, linkID));
            return task == null ? null : task.LinkData;
        }

        /// <summary>
        /// The control view behind a data item published on a link in the given direction; its
        /// ControlName is null when nothing is published.
        /// </summary>
        public PublisherDataAttributes GetPublisherDataAttributes(string linkID, string dataItemName, FLOWDIRECTION flowDirection)
        {
            // A TWOWAY publication matches any requested direction, and the first match in
            // document order wins. If an OutFlow entry comes before a TWOWAY one for the same link
            // and item, asking for OutFlow returns the OutFlow entry and asking for InFlow returns
            // the TWOWAY one.
            return _publications.FirstOrDefault(p => Same(p.LinkID, linkID) && Same(p.DataItemName, dataItemName) &&
                                                     (p.FlowDirection == flowDirection || p.FlowDirection == FLOWDIRECTION.TWOWAY))
                   ?? new PublisherDataAttributes();
        }

        public ReportAttributes GetReportAttributes(string reportName)
        {
            // First throws InvalidOperationException for an unknown report name.
            return _reports.First(r => Same(r.Name, reportName));
        }

        #endregion

        #region Services

        /// <summary>Whether the screen defines the service; gives its index and base-artifact flag.</summary>
        public bool IsServiceExist(string serviceName, out int serviceIndex, out bool baseArtifact)
        {
            serviceIndex = _services.FindIndex(s => Same(s.Name, serviceName));
            // baseArtifact is false whenever the service is not found.
            baseArtifact = serviceIndex >= 0 && _services[serviceIndex].BaseArtifact;
            return serviceIndex >= 0;
        }

        public ServiceAttributes GetServiceAttributes(int serviceIndex)
        {
            // serviceIndex comes from IsServiceExist; passing its -1 throws.
            return _services[serviceIndex];
        }

        public string[] GetServiceSegments(string serviceName, int serviceIndex)
        {
            // Returns the stored SegmentNames array built at load.
            return _services[serviceIndex].SegmentNames;
        }

        /// <summary>The segment of the service at serviceIndex; segmentIndex receives its index.</summary>
        public SegmentAttributes GetSegmentAttributes(string serviceName, string segmentName, int serviceIndex, ref int segmentIndex)
        {
            // segmentIndex is assigned before the lookup, so for an unknown segment the caller's
            // variable already holds -1 when indexing throws ArgumentOutOfRangeException.
            segmentIndex = _services[serviceIndex].Segments.FindIndex(g => Same(g.Name, segmentName));
            return _services[serviceIndex].Segments[segmentIndex];
        }

        public string[] GetSegmentDataItems(string serviceName, string segmentName, int serviceIndex, int segmentIndex)
        {
            // Item names in document order.
            return _services[serviceIndex].Segments[segmentIndex].DataItems.Select(d => d.Name).ToArray();
        }

        public DIAttributes GetSegmentDIAttributes(string serviceName, string segmentName, string dataItemName, int serviceIndex, int segmentIndex)
        {
            // First throws InvalidOperationException when the segment has no data item of that
            // name.
            return _services[serviceIndex].Segments[segmentIndex].DataItems.First(d => Same(d.Name, dataItemName));
        }

        #endregion

        private static bool Same(string a, string b)
        {
            // The ordinal comparison ignores case and does not depend on culture; two nulls
            // compare equal, while null and "" do not.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Text(XElement e, string name, string fallback = "")
        {
            // The explicit string conversion of a missing attribute is null, so the fallback
            // applies only when the attribute is absent; an empty attribute stays "".
            return (string)e.Attribute(name) ?? fallback;
        }

        private static bool Flag(XElement e, string name)
        {
            // The bool? conversion from LINQ to XML accepts true, false, 1 and 0, and throws
            // FormatException for other text; an absent attribute reads as false.
            return (bool?)e.Attribute(name) ?? false;
        }

        private static T Parse<T>(XElement e, string name, string fallback)
        {
            // The fallback is an enum name used only when the attribute is missing. Enum.Parse
            // ignores case here, also accepts numeric text, and throws ArgumentException for an
            // unknown name.
            return (T)Enum.Parse(typeof(T), Text(e, name, fallback), true);
        }

        private static List<string> List(XElement e, string name)
        {
            string value = (string)e.Attribute(name);
            // The value is lower-cased, then split on ";" with empty parts dropped: "Grid1;;Ed2;"
            // gives grid1 and ed2. A missing attribute gives null and an empty one gives an empty
            // list.
            return value == null ? null : value.ToLowerInvariant().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
