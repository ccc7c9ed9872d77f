// Stand-in (part of the CAD system's stand-in): the command manager API as the add-in calls it.
// Command groups (their items: name, hint, tooltip, callback name, user id) and command tabs per
// document type (their boxes of command ids) are kept in memory; every add and remove is printed
// through StubLog. The host program reads them back (TabsFor, FindCommand) to show the buttons.
using System.Collections.Generic;
using System.Linq;

namespace SldWorks
{
    public interface ICommandManager
    {
        ICommandGroup CreateCommandGroup2(int UserID, string Title, string Hint, string ToolTip, int MainIconList, bool IgnorePreviousVersion, ref int Errors);
        bool RemoveCommandGroup(int UserID);
        bool GetGroupDataFromRegistry(int UserID, out object IDs);
        ICommandTab AddCommandTab(int DocType, string Name);
        CommandTab GetCommandTab(int DocType, string Name);
        bool RemoveCommandTab(ICommandTab Tab);
        object CommandTabs(int DocType);
    }

    public interface ICommandGroup
    {
        int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID, int MenuTBOption);
        int get_CommandID(int Index);
        bool HasToolbar { get; set; }
        bool HasMenu { get; set; }
        object IconList { get; set; }
        object MainIconList { get; set; }
        bool Activate();
    }

    public interface ICommandTab
    {
        string Name { get; set; }
        ICommandTabBox AddCommandTabBox();
    }

    public interface ICommandTabBox
    {
        bool AddCommands(int[] IDs, int[] TextTypes);
    }

    /// <summary>One button of a command group.</summary>
    public class CommandItem
    {
        public CommandGroup Group;
        public int Index;
        public int CommandId;
        public string Name, Hint, ToolTip, Callback, EnableMethod;
        public int UserId, MenuToolbarOption;
    }

    public class CommandGroup : ICommandGroup
    {
        public int Id { get; }
        public string Title { get; }
        public string Hint { get; }
        public string Tooltip { get; }
        public bool Active { get; private set; }
        public List<CommandItem> Items { get; } = new List<CommandItem>();

        public CommandGroup(int id, string title, string hint, string tooltip)
        {
            Id = id; Title = title; Hint = hint; Tooltip = tooltip;
        }

        public int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID, int MenuTBOption)
        {
            int index = Items.Count;
            // Command ids are the stand-in's own: group id * 1000 + item index, unique across groups.
            Items.Add(new CommandItem
            {
                Group = this, Index = index, CommandId = Id * 1000 + index,
                Name = Name, Hint = HintString, ToolTip = ToolTip, Callback = CallbackFunction,
                EnableMethod = EnableMethod, UserId = UserID, MenuToolbarOption = MenuTBOption
            });
            StubLog.Write($"command group {Id}: item {index} '{Name}' added (callback {CallbackFunction}, user id {UserID})");
            return index;
        }

        public int get_CommandID(int Index)
        {
            return Index >= 0 && Index < Items.Count ? Items[Index].CommandId : -1;
        }

        public bool HasToolbar { get; set; }
        public bool HasMenu { get; set; }
        public object IconList { get; set; }
        public object MainIconList { get; set; }

        public bool Activate()
        {
            Active = true;
            StubLog.Write($"command group {Id} '{Title}' activated with {Items.Count} items");
            return true;
        }
    }

    public class CommandTabBox : ICommandTabBox
    {
        public List<int> CommandIds { get; } = new List<int>();
        internal CommandTab Tab;

        public bool AddCommands(int[] IDs, int[] TextTypes)
        {
            var ids = IDs;
            if (ids == null) return false;
            CommandIds.AddRange(ids);
            StubLog.Write($"tab '{Tab.Name}': {ids.Length} commands added ({string.Join(", ", ids)})");
            return true;
        }
    }

    public class CommandTab : ICommandTab
    {
        public string Name { get; set; }
        public int DocType { get; internal set; }
        public List<CommandTabBox> Boxes { get; } = new List<CommandTabBox>();

        public ICommandTabBox AddCommandTabBox()
        {
            var box = new CommandTabBox { Tab = this };
            Boxes.Add(box);
            return box;
        }
    }

    public class CommandManager : ICommandManager
    {
        private readonly List<CommandGroup> _groups = new List<CommandGroup>();
        private readonly Dictionary<int, List<CommandTab>> _tabs = new Dictionary<int, List<CommandTab>>();

        public IReadOnlyList<CommandGroup> Groups => _groups;

        public ICommandGroup CreateCommandGroup2(int UserID, string Title, string Hint, string ToolTip, int MainIconList, bool IgnorePreviousVersion, ref int Errors)
        {
            // A group created again with the same id replaces the earlier one.
            _groups.RemoveAll(g => g.Id == UserID);
            var group = new CommandGroup(UserID, Title, Hint, ToolTip);
            _groups.Add(group);
            Errors = 0;
            StubLog.Write($"command group {UserID} '{Title}' created (ignore previous: {IgnorePreviousVersion.ToString().ToLowerInvariant()})");
            return group;
        }

        public bool RemoveCommandGroup(int UserID)
        {
            var group = _groups.FirstOrDefault(g => g.Id == UserID);
            if (group == null)
            {
                StubLog.Write($"command group {UserID} not found, nothing removed");
                return false;
            }
            _groups.Remove(group);
            StubLog.Write($"command group {UserID} '{group.Title}' removed");
            // Tabs are removed by the add-in itself; say so when one still shows this group's commands.
            var ids = new HashSet<int>(group.Items.Select(i => i.CommandId));
            foreach (var pair in _tabs)
                foreach (var tab in pair.Value)
                    if (tab.Boxes.Any(b => b.CommandIds.Any(ids.Contains)))
                        StubLog.Write($"note: tab '{tab.Name}' for document type {pair.Key} still holds commands of removed group {UserID}");
            return true;
        }

        // The stand-in keeps nothing from earlier sessions, so there is never stored group data.
        public bool GetGroupDataFromRegistry(int UserID, out object IDs)
        {
            IDs = null;
            return false;
        }

        public ICommandTab AddCommandTab(int DocType, string Name)
        {
            var tab = new CommandTab { Name = Name, DocType = DocType };
            TabList(DocType).Add(tab);
            StubLog.Write($"tab '{Name}' added for document type {DocType}");
            return tab;
        }

        public CommandTab GetCommandTab(int DocType, string Name)
        {
            return TabList(DocType).FirstOrDefault(t => t.Name == Name);
        }

        public bool RemoveCommandTab(ICommandTab Tab)
        {
            var tab = Tab as CommandTab;
            if (tab == null || !TabList(tab.DocType).Remove(tab)) return false;
            StubLog.Write($"tab '{tab.Name}' removed for document type {tab.DocType}");
            return true;
        }

        public object CommandTabs(int DocType)
        {
            return TabList(DocType).Cast<object>().ToArray();
        }

        // For the host program: the tabs shown for a document type, in the order they were added.
        public IReadOnlyList<CommandTab> TabsFor(int docType) => TabList(docType).ToList();

        // For the host program: the item a command id (as put into a tab box) stands for, or null.
        public CommandItem FindCommand(int commandId)
        {
            return _groups.SelectMany(g => g.Items).FirstOrDefault(i => i.CommandId == commandId);
        }

        private List<CommandTab> TabList(int docType)
        {
            if (!_tabs.TryGetValue(docType, out var list)) _tabs[docType] = list = new List<CommandTab>();
            return list;
        }
    }
}
