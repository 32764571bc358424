using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.Views.Data;


namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// A class that represents a view model for the ServerGroupingView
    /// </summary>
    public class ServerGroupingViewModel : DialogViewModelBase
    {
        #region Private fields
        /// <summary>
        /// Property that holds the currently selected HierarchyItem when adding items to different hierarchyItems
        /// </summary>
        private HierarchyItem m_selectedItem;
        
        /// <summary>
        /// Property that stores the main hierarchy
        /// </summary>
        private ThreadSafeObservableCollection<HierarchyItem> m_hierarchy = new ThreadSafeObservableCollection<HierarchyItem>();
        
        /// <summary>
        /// Property that stores the list of groups that are found when resolving the main hierarchy
        /// </summary>
        private ThreadSafeObservableCollection<MonitorGroup> m_groupsList = new ThreadSafeObservableCollection<MonitorGroup>();
        
        /// <summary>
        /// Property that stores the list of servers that are found when resolving the main hierarchy
        /// </summary>
        private ThreadSafeObservableCollection<MonitorServer> m_serversList = new ThreadSafeObservableCollection<MonitorServer>();
        
        /// <summary>
        /// Property that stores the list groups from the database
        /// </summary>
        private ThreadSafeObservableCollection<MonitorGroup> m_originalGroupsList = new ThreadSafeObservableCollection<MonitorGroup>();
        
        /// <summary>
        /// Property that stores the list servers from the database
        /// </summary>
        private ThreadSafeObservableCollection<MonitorServer> m_originalServersList = new ThreadSafeObservableCollection<MonitorServer>();
        
        /// <summary>
        /// Property that stores the currently selected group 
        /// </summary>
        private MonitorGroup m_selectedGroup = new MonitorGroup();
        
        /// <summary>
        /// Property that holds the group we are looking for in the FindGroupById() method
        /// </summary>
        private HierarchyItem FoundGroup;
        #endregion

        #region Constructor
        
        public ServerGroupingViewModel()
        {
            // The tree must be built first, because both extraction steps walk Hierarchy.
            CreateHierarchy();
            // extract groups from Hierarchy
            ExtractGroupsList(Hierarchy);
            // extract servers from Hierarchy
            ExtractServersList(Hierarchy);
        }
        
        #endregion

        #region Properties
        /// <summary>
        /// Property that represents the main hierarchy
        /// </summary>
        public ThreadSafeObservableCollection<HierarchyItem> Hierarchy
        {
            get { return m_hierarchy; }
            set
            {
                m_hierarchy = value;
                RaisePropertyChanged(() => Hierarchy);
            }
        }
        /// <summary>
        /// Property that represents the list of groups from the main hierarchy
        /// </summary>
        public ThreadSafeObservableCollection<MonitorGroup> GroupsList
        {
            get { return m_groupsList; }
            set
            {
                m_groupsList = value;
                RaisePropertyChanged(() => GroupsList);
                // The context-menu list and its enabled flag derive from GroupsList, so they are
                // raised with it.
                RaisePropertyChanged(() => GroupsListForContextMenu);
                RaisePropertyChanged(() => IsContextMenuEnabled);
            }
        }
        /// <summary>
        /// Property that represents the list of groups that are displayed in the context menu
        /// </summary>
        public ThreadSafeObservableCollection<MonitorGroup> GroupsListForContextMenu
        {
            // A new filtered collection is built on every read, so the view sees changes only when
            // PropertyChanged is raised for this property. Adding to the returned collection does
            // not change GroupsList.
            get
            {
                // default group is only visible in the grouping view, so we filter it out so we don't see it in the context menu
                return new ThreadSafeObservableCollection<MonitorGroup>(GroupsList.Where(obj => !obj.IsDefault));
            }
        }
        /// <summary>
        /// Property that controls whether the context menu will be visible or not
        /// </summary>
        public bool IsContextMenuEnabled
        {
            // if there no groups other than the default group, disable the context menus
            get { return !(GroupsListForContextMenu.Count == 0); }
        }
        /// <summary>
        /// Property that represents the list of servers from the main hierarchy
        /// </summary>
        public ThreadSafeObservableCollection<MonitorServer> ServersList
        {
            get { return m_serversList; }
            set
            {
                m_serversList = value;
                RaisePropertyChanged(() => ServersList);
            }
        }

        /// <summary>
        /// Property that represents list of groups from YukonGroups table
        /// </summary>
        public ThreadSafeObservableCollection<MonitorGroup> OriginalGroupsList
        {
            get { return m_originalGroupsList; }
            set
            {
                m_originalGroupsList = value;
                RaisePropertyChanged(() => OriginalGroupsList);
            }
        }

        /// <summary>
        /// Property that represents list of servers from YukonServers table
        /// </summary>
        public ThreadSafeObservableCollection<MonitorServer> OriginalServersList
        {
            get { return m_originalServersList; }
            set
            {
                m_originalServersList = value;
                RaisePropertyChanged(() => OriginalServersList);
            }
        }

        /// <summary>
        /// Property that represents the hierarchy item that is currently selected in the VirtualServerTree
        /// </summary>
        public HierarchyItem SelectedItem
        {
            get { return m_selectedItem; }
            set
            {   //when changing the hierarchyItem we get the model of the hierarchy item
                // Anything other than a group, including null, leaves a placeholder MonitorGroup
                // with an empty Id. This means SelectedGroup is never null here and the Remove
                // button stays disabled.
                if (value != null && value.Model is MonitorGroup)
                {
                    // update the currently selected hierarchyItem property
                    SelectedGroup = value.Model as MonitorGroup;
                }
                else
                {
                    SelectedGroup = new MonitorGroup();
                }

                m_selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }
        /// <summary>
        /// Property that represents the monitorGroup that is currently selected in the VirtualServerTree
        /// </summary>

        public MonitorGroup SelectedGroup
        {
            get { return m_selectedGroup; }
            set
            {
                m_selectedGroup = value; 
                RaisePropertyChanged(() => SelectedGroup);
                RaisePropertyChanged(() => IsRemoveButtonEnabled);
            }
        }
        /// <summary>
        /// Property that disables a button if there is no hierarchyItem selected
        /// </summary>
        public bool IsRemoveButtonEnabled
        {
            get
            {
                // An empty Id marks the placeholder set when nothing or a server is selected. The
                // default group cannot be removed either.
                if (SelectedGroup != null)
                    return SelectedGroup.Id != default(Guid) && !SelectedGroup.IsDefault;
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Method that checks if a group with the default group name for the selected language already exists and if so it assigns
        /// a different group name that does not exist in the database yet.
        /// The default there iterates from 1-500 depending on the number of default groups if "Group1" already exists it will
        /// create a group with the group name "Group2"
        /// </summary>
        public string SetGroupName()
        {
            string groupName = string.Empty;

            // With no groups at all, the name for an empty list is used. Otherwise the first free
            // number from 1 to 499 is taken: with 1 and 2 already used, i = 3. If all 499 are
            // used, no name is assigned and the initial value is returned.
            if (GroupsList.Count == 0)
            {
                groupName = GuiStrings.EmptyGroupGroupName;
            }
            else
            {
                //To prevent infinite loop we iterate through a list of 500 elements
                for (int i = 1; i< 500; i++)
                {
                    if (GroupsList.Where(group => @group.GroupName == string.Format(GuiStrings.DefaultGroupName, i.ToString())).ToList().Count == 0)
                    {
                        groupName = string.Format(GuiStrings.DefaultGroupName, i.ToString());
                        break;
                    }
                }
            }
            return groupName;
        }

        /// <summary>
        /// Iterates through the list of groups and servers and populates the HierarchyNodeCollection
        /// </summary>
        public void CreateHierarchy()
        {
            List<MonitorServer> servers = ClientCommunication.Instance.Invoke.GetAllServers().ToList();
            List<MonitorGroup> groups = ClientCommunication.Instance.Invoke.GetAllGroups().ToList();
            
            // Groups arrive in any order. A group whose parent is not yet in the tree fails to
            // resolve, stays in the list and is retried on the next pass, and the loop ends only
            // when every group has been placed.
            while (groups.Count != 0)
            {
                // Walking backwards lets RemoveAt drop a placed entry without shifting the entries
                // still to be visited in this pass.
                for (int i = groups.Count - 1; i >= 0; i--)
                {
                    GroupHierarchyItem item = new GroupHierarchyItem(groups[i], null);
                    if (ResolveHierarchy(item, Hierarchy))
                    {
                        groups.RemoveAt(i);
                    }
                }
            }

            // Servers are resolved only after all groups are in the tree, so a server never waits
            // on a group that is still unplaced.
            while (servers.Count != 0)
            {
                for (int i = servers.Count - 1; i >= 0; i--)
                {
                    ServerHierarchyItem item = new ServerHierarchyItem(servers[i]);
                    if (ResolveHierarchy(item, Hierarchy))
                    {
                        servers.RemoveAt(i);
                    }
                }
            }
            // get list of original groups
            var originalServerList = ClientCommunication.Instance.Invoke.GetAllServers().ToList();
            // The baseline that OK compares against comes from a second fetch, because the lists
            // fetched above are emptied by the resolving loops.
            var originalGroupsList = ClientCommunication.Instance.Invoke.GetAllGroups().ToList();

            foreach (MonitorGroup group in originalGroupsList)
            {
                OriginalGroupsList.Add(group);
            }

            foreach (MonitorServer server in originalServerList)
            {
                OriginalServersList.Add(server);
            }

            RaisePropertyChanged(() => Hierarchy);

        }

        /// <summary>
        /// This method resolves the hierarchy dependencies.. If we are adding a server or group with no group parent..
        ///  it will not iterate through the collection at all and simply add the item..
        /// </summary>
        /// <param name="itemToAdd">HierarchyItem to be added</param>
        /// <param name="list">Reference to a list of HierarchyItems where the item should be added</param>
        /// <returns>True if successful, otherwise false</returns>
        private bool ResolveHierarchy(HierarchyItem itemToAdd, ThreadSafeObservableCollection<HierarchyItem> list)
        {
            bool result = false;

            // A Guid.Empty GroupId marks a top-level item. For a group, GroupId is the parent's Id
            // and Id is its own.
            if (itemToAdd.Model is MonitorGroup && (itemToAdd.Model as MonitorGroup).GroupId == Guid.Empty
                || itemToAdd.Model is MonitorServer && (itemToAdd.Model as MonitorServer).GroupId == Guid.Empty)
            {
                list.Add(itemToAdd);
                result = true;
            }
            else
            {
                // Only GroupHierarchyItem entries are tried as parents, and a child list is
                // searched only while no match has been found. Returning false tells
                // CreateHierarchy to retry the item on a later pass.
                foreach (HierarchyItem item in list)
                {
                    // Servers can not have childItems, only groups can..
                    if (item is GroupHierarchyItem)
                    {
                        if ((itemToAdd.Model is MonitorGroup && (itemToAdd.Model as MonitorGroup).GroupId == (item as GroupHierarchyItem).Group.Id)
                            || (itemToAdd.Model is MonitorServer && (itemToAdd.Model as MonitorServer).GroupId == (item as GroupHierarchyItem).Group.Id))
                        {
                            item.ChildItems.Add(itemToAdd);
                            result = true;
                        }
                        if (!result && item.ChildItems.Count != 0)
                            result = ResolveHierarchy(itemToAdd, item.ChildItems);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method iterates through a hierarchy and extracts all the servers from it..
        /// </summary>
        /// <param name="hierarchy">The hierarchy to be iterated</param>
        public void ExtractServersList(ThreadSafeObservableCollection<HierarchyItem> hierarchy)
        {
            // stop condition
            if (hierarchy.Count != 0)
            {
                foreach (var item in hierarchy)
                {
                    // stop condition
                    if (item.Model is MonitorServer)
                    {
                        ServersList.Add(item.Model as MonitorServer);
                        RaisePropertyChanged(() => ServersList);
                    }
                    // stop condition
                    if (item.ChildItems.Count != 0)
                    {
                        ExtractServersList(item.ChildItems);
                    }
                }
            }
        }

        /// <summary>
        /// This method iterates through a hierarchy and extracts all groups from it..
        /// </summary>
        /// <param name="hierarchy">The hierarchy to be iterated</param>
        public void ExtractGroupsList(ThreadSafeObservableCollection<HierarchyItem> hierarchy)
        {
            // stop condition
            if (hierarchy.Count != 0)
            {
                foreach (var item in hierarchy)
                {
                    // stop condition
                    if (item.Model is MonitorGroup)
                    {
                        GroupsList.Add(item.Model as MonitorGroup);
                        RaisePropertyChanged(() => GroupsList);
                        RaisePropertyChanged(() => GroupsListForContextMenu);
                        RaisePropertyChanged(() => IsContextMenuEnabled);
                    }
                    // stop condition
                    if (item.ChildItems.Count != 0)
                    {
                        ExtractGroupsList(item.ChildItems);
                    }
                }
            }
        }

        /// <summary>
        /// This method iterates through a hierarchy in order to find groupHierarchyItem by given id.
        /// </summary>
        /// <param name="hierarchy">The hierarchy in which a GroupHierarchy Item would be searched</param>
        /// <param name="id">The id of the GroupHierarchyItem that we are searching for </param>
        /// <returns>GroupHierarchyItem that has the given Id</returns>
        public HierarchyItem FindGroupById(ThreadSafeObservableCollection<HierarchyItem> hierarchy, Guid id)
        {
            // iterate until all items have been searched
            if (hierarchy.Count != 0)
            {
                // A match returns at once, whether in this list or in a child list; with no
                // match anywhere the result is null.
                foreach (var item in hierarchy)
                {
                    if (item.Model is MonitorGroup && (item.Model as MonitorGroup).Id == id)
                    {
                        FoundGroup = item;
                        return FoundGroup;
                    }
                    // recursively call the function passing all items inside the current group as a parameter..
                    FoundGroup = FindGroupById(item.ChildItems, id);
                    if (FoundGroup != null)
                        return FoundGroup;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// This method updates the displayed header name and the EditableTextHeader property 
        /// after the header is edited in the Description view..
        /// It then adds the SelectedGroup to the GroupsList collection and raises the property changed event for the collection..
        /// </summary>
        /// <param name="newName">The new name of the edited header</param>
        public void UpdateGroupName(string newName)
        {
            // IndexOf finds the entry because SelectedGroup is the same model object that
            // ExtractGroupsList or CmdAddGroup put into GroupsList. Renaming it here also renames
            // the model held by the tree item, while the Header is set separately.
            int idxSelected = GroupsList.IndexOf(SelectedGroup);

            GroupsList[idxSelected].GroupName = newName;

            RaisePropertyChanged(() => GroupsList);
            RaisePropertyChanged(() => GroupsListForContextMenu);
            RaisePropertyChanged(() => IsContextMenuEnabled);

            // get item that is edited
            HierarchyItem item = FindGroupById(Hierarchy, GroupsList[idxSelected].Id);
            
            // apply changed for gui
            item.Header = newName;

            // assign the current group to the selected group element
            SelectedGroup = GroupsList[idxSelected];
        }

        /// <summary>
        /// This method adds an Item to given hierarchyItem,  shouldRemove parameter is set to true
        /// by default, because we want to remove it from the previous parent
        /// </summary>
        /// <param name="itemToAddTo">The Hierarchy Item that we want to add our HierarchyItem to</param>
        /// <param name="itemToAdd">The Hierarchy Item that we are going to add to the Parent</param>
        /// <param name="shouldRemove">If set to true removes the HierarchyItem from it's Parent</param>
        public void AddItemToHierarchyItem(HierarchyItem itemToAddTo, HierarchyItem itemToAdd, bool shouldRemove = true)
        {
            // A group is never moved into itself or into one of its own descendants.
            if (itemToAddTo == itemToAdd || FindGroupById(itemToAdd.ChildItems, (itemToAddTo.Model as MonitorGroup).Id) != null)
                return;

            // Try to remove the Hierarchy Item from its previous parent
            if (shouldRemove)
            {
                // if the hierarchyItem to remove is of type Server
                HierarchyItem groupFound;
                // The old parent is looked up through the model's GroupId before that GroupId is
                // overwritten below. Reversing the order would look up the new parent instead.
                if (itemToAdd is ServerHierarchyItem)
                {
                    // get the previous groupParentId
                    groupFound = FindGroupById(Hierarchy, (itemToAdd.Model as MonitorServer).GroupId);
                }
                else
                {
                    // otherwise it is of type MonitorGroup
                    groupFound = FindGroupById(Hierarchy, (itemToAdd.Model as MonitorGroup).GroupId);
                }
                // if the parent is found
                if (groupFound != null)
                    // remove the HierarchyItem
                    groupFound.ChildItems.Remove(itemToAdd);
                // otherwise it sits at the root
                else
                    Hierarchy.Remove(itemToAdd);
            }

            // then add the hierarchyItem to the parent specified in the argument list
            if (itemToAdd is ServerHierarchyItem)
            {
                // set the GroupId of the item to the Id of it's new Parent
                (itemToAdd.Model as MonitorServer).GroupId = (itemToAddTo.Model as MonitorGroup).Id;
            }
            else
            {
                (itemToAdd.Model as MonitorGroup).GroupId = (itemToAddTo.Model as MonitorGroup).Id;
            }
            // we add the HierarchyItem to the ItemsParent which is the ItemToAddTo
            itemToAddTo.ChildItems.Add(itemToAdd);
            RaisePropertyChanged(() => Hierarchy);
        }

        /// <summary>
        /// This method will be called when we want to delete a group but we want to keep the servers, the servers
        /// will be moved to the first parent found up the hierarchy
        /// </summary>
        /// <param name="hierarchy">The hierarchy from which we are removing the child Items</param>
        public void RemoveChildItems(ThreadSafeObservableCollection<HierarchyItem> hierarchy)
        {
            // Walks backwards because moving a server removes it from this very collection, which
            // would otherwise shift the entries not yet visited.
            for (int i = hierarchy.Count() - 1 ; i >= 0 ; i--)
            {
                var item = hierarchy.ElementAt(i);

                // if the hierarchyItem is of type Server
                if (item is ServerHierarchyItem)
                {
                    // move the hierarchyItem to the first Parent higher up in the hierarchy
                    AddItemToHierarchyItem(Hierarchy.ElementAt(0), item);
                }
                else
                {
                    // Nested groups are dropped from GroupsList so OK treats them as deleted, and
                    // their contents go through the same walk. Servers at any depth end up under
                    // the first root item, not under the removed group's parent.
                    GroupsList.Remove(item.Model as MonitorGroup);
                    RaisePropertyChanged(() => GroupsList);
                    RaisePropertyChanged(() => GroupsListForContextMenu);
                    RaisePropertyChanged(() => IsContextMenuEnabled);
                    RemoveChildItems(item.ChildItems);

                }
            }
        }

        /// <summary>
        /// This method removes a group from the GroupsList and the Hierarchy collection..
        /// </summary>
        /// <param name="groupToRemove">The MonitorGroup to be removed</param>
        public void RemoveHierarchyItem(MonitorGroup groupToRemove)
        {
            // Child items are handled first so their servers are moved out before the group is
            // detached from its parent.
            HierarchyItem item = FindGroupById(Hierarchy, groupToRemove.Id);
            if (item.ChildItems.Count != 0)
                RemoveChildItems(item.ChildItems);
            
            // store the parent of the deleted item
            HierarchyItem itemFound = FindGroupById(Hierarchy, groupToRemove.GroupId);
            if (itemFound != null)
                // delete the group item
                itemFound.ChildItems.Remove(item);
            // a group with no parent sits at the root
            else
                Hierarchy.Remove(item);
            // aldso delete if from the groupslist so that it does not appear int the context menu
            GroupsList.Remove(groupToRemove);
            RaisePropertyChanged(() => GroupsList);
            RaisePropertyChanged(() => GroupsListForContextMenu);
            RaisePropertyChanged(() => IsContextMenuEnabled);
        }

        public override void OK(object obj)
        {
            IsBusy = true;

            try
            {   //update based on GroupsList and Server list
                // Walks the tree as it stands now, so each entry carries the GroupId set by moves
                // in the dialog.
                ExtractServersList(Hierarchy);

                #region Updated Groups Initialization

                List<MonitorGroup> addedGroupsList = new List<MonitorGroup>();
                List<MonitorGroup> deletedGroupsList = new List<MonitorGroup>();
                List<MonitorGroup> updateGroupsList = new List<MonitorGroup>();
                #endregion

                #region Updated Servers Initialization
                List<MonitorServer> updatedServersList = new List<MonitorServer>();
                #endregion

                #region Groups Update
                // The default group is left out of all three lists, so it is never added, updated
                // or deleted here. Groups already in the baseline are sent as updates whether or
                // not they changed, and new groups are forced enabled and non-default.
                foreach (var group in GroupsList.Where(g => g.IsDefault == false))
                {
                    if (OriginalGroupsList.Where(g => g.Id == group.Id).Count() == 0)
                    {
                        group.Enabled = true;
                        group.IsDefault = false;
                        addedGroupsList.Add(group);
                    }
                    else
                    {
                        updateGroupsList.Add(group);
                    }
                }
                //get all deleted Groups
                foreach (var group in OriginalGroupsList.Where(g => g.IsDefault == false))
                {
                    // A stored group missing from GroupsList was removed in the dialog, since both
                    // removal paths drop groups from GroupsList.
                    if (GroupsList.Where(g => g.Id == group.Id).Count()== 0)
                    {
                        deletedGroupsList.Add(group);
                    }
                }
                #endregion

                #region Servers Update
                foreach (var server in OriginalServersList)
                {
                    // newGroupId holds the group from the edited tree and oldGroupId the stored
                    // one. First throws if a stored server has no entry in ServersList, and that
                    // exception reaches the catch below.
                    Guid newGroupId = ServersList.Where(omg => omg.Id == server.Id).First().GroupId;
                    Guid oldGroupId = server.GroupId;
                    // Only servers whose group differs are sent.
                    if (oldGroupId != newGroupId)
                    {
                        updatedServersList.Add(ServersList.Where(g => g.Id == server.Id).First());
                    }
                }
                #endregion
                // Calls run in a fixed order: new groups first, then servers of deleted groups are
                // moved to the first root item, then groups are deleted, and changed groups and
                // moved servers are saved last. Servers are reassigned before DeleteGroups so they
                // are moved off a group before it is deleted.
                ClientCommunication.Instance.Invoke.AddGroups(addedGroupsList);
                //Because new groups are added to default parent we have to update default groupId
                var serverList = ClientCommunication.Instance.Invoke.GetAllServers().ToList();
                foreach (var group in deletedGroupsList)
                {
                    foreach (var server in serverList)
                    {
                        if (server.GroupId == group.Id)
                        {
                            // Servers of a deleted group fall back to the first root item, the
                            // same target used when groups are removed in the dialog.
                            server.GroupId = (Hierarchy.ElementAt(0).Model as MonitorGroup).Id;
                            ClientCommunication.Instance.Invoke.UpdateServer(server);
                        }
                    }
                }

                ClientCommunication.Instance.Invoke.DeleteGroups(deletedGroupsList);
                ClientCommunication.Instance.Invoke.UpdateGroups(updateGroupsList);
                ClientCommunication.Instance.Invoke.UpdateServers(updatedServersList);


            }
            catch (Exception ex)
            {
                // The error is only shown. The reload, the IsBusy reset and base.OK below run
                // after a failure as well.
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
            ViewModelLocator.Main.ReloadMonitoredServers();

            IsBusy = false;

            base.OK(obj);
        }
        #region Private member functions

        /// <summary>
        /// Command that adds a monitorGroup inside the currently selected group
        /// </summary>
        private RelayCommand m_cmdAddGroup;
        
        /// <summary>
        /// Command that removes a monitorGroup inside the currently selected group
        /// </summary>
        private RelayCommand m_cmdRemoveGroup;
        
        /// <summary>
        /// Command that moves the currently selected HierarchyItem to another MonitorGroup
        /// </summary>
        private RelayCommand<Guid> m_cmdMoveItemToGroup;
        #endregion

        #region Public commands

        /// <summary>
        /// Command that executes a member function
        /// which Adds a group under the currently selected group
        /// </summary>
        public RelayCommand CmdAddGroup
        {
            get
            {
                return m_cmdAddGroup ?? (m_cmdAddGroup = new RelayCommand(() =>
                    {
                        // create a hierarchyItem with model of type MonitorGroup
                        MonitorGroup newGroup = new MonitorGroup {Id = Guid.NewGuid(), GroupName = SetGroupName()};

                        // on the initial creation the default group will not be selected, it is inecessary to assign it as a parent
                        newGroup.GroupId = (SelectedItem != null && !(SelectedItem is ServerHierarchyItem)) ? (SelectedItem.Model as MonitorGroup).Id : (Hierarchy.ElementAt(0).Model as MonitorGroup).Id;
                        // The parent is the selected group, or the first root item when nothing or
                        // a server is selected. A plain HierarchyItem is enough here, since
                        // FindGroupById goes by the model type, not the item type.
                        HierarchyItem item = new HierarchyItem(newGroup, newGroup.GroupName, null);

                        // check to see if we have only created the default group or if it has been created on top of another group
                        if (SelectedItem != null && !(SelectedItem is ServerHierarchyItem))
                        {
                            // shouldRemove is false because the new item has no previous parent to
                            // be taken out of.
                            AddItemToHierarchyItem(SelectedItem, item, false);
                        }
                        // this is executed if the group was created for the first time and the default Group is selected
                        else
                            Hierarchy.ElementAt(0).ChildItems.Add(item);
                        // add the group to the GroupsList
                        GroupsList.Add(newGroup);
                        // After the lists are raised, the new item is selected, which makes it
                        // SelectedGroup so a following rename applies to it.
                        RaisePropertyChanged(() => GroupsList);
                        RaisePropertyChanged(() => GroupsListForContextMenu);
                        RaisePropertyChanged(() => IsContextMenuEnabled);
                        // assign the newly created property to the selected one
                        SelectedItem = item;
                    }));
            }
        }

        /// <summary>
        /// Command that executes a member function
        /// which removes a group and it's childItems from the Hierarchy
        /// </summary>
        public RelayCommand CmdRemoveGroup
        {
            get
            {
                return m_cmdRemoveGroup ?? (m_cmdRemoveGroup = new RelayCommand(() =>
                    {
                        MonitorGroup model = SelectedGroup;
                        RemoveHierarchyItem(model);
                        // Resetting to a placeholder disables the Remove button, since the removed
                        // group is no longer in the tree.
                        SelectedGroup = new MonitorGroup();
                    }));
            }
        }

        /// <summary>
        /// Command that executes a member function
        /// which moves a hierarchyItem to a different group
        /// </summary>
        public RelayCommand<Guid> CmdMoveItemToGroup
        {
            get
            {
                return m_cmdMoveItemToGroup ?? (m_cmdMoveItemToGroup = new RelayCommand<Guid>(param =>
                    {
                        Guid idOfItem = param;


                        // param is the Id of the target group. The selected item is taken out of
                        // its current parent and added under that group.
                        HierarchyItem parentItemToMoveInto = FindGroupById(Hierarchy, idOfItem);
                        if (SelectedItem != null)
                        {
                            AddItemToHierarchyItem(parentItemToMoveInto, SelectedItem);
                        }
                    }));
            }
        }
        #endregion

    }
}
