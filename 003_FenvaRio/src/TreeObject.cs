/*
 * Tree-view items for two separate trees, left and right, that show user groups, their subgroups
 * and users, and each user's trainings. The Children getters build new item objects on every read.
 * Expansion and checked state therefore survive a rebuild only through static per-side lists of
 * IDs. Setting IsExpanded on a group or user, or IsChecked on a training, adds or removes its ID
 * in the list for its side, and the constructors read those lists back. Selection is restored
 * instead from static selected-ID fields on each subclass. ClearLeftStates and ClearRightStates
 * empty one side's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARVATRO.Database;
using System.Windows.Controls;

namespace FenvaRio
{
    /// <summary>
    /// Parent class for all objects visible on left/right tree view
    /// </summary>
    abstract class TreeObject
    {
        /// <summary>
        /// The lists are static, so they are shared by every item on a side and outlive the items
        /// themselves. Groups, users and trainings have separate lists, so equal ID numbers of
        /// different kinds do not clash.
        /// </summary>
        protected static List<int> _leftExpandedGroups = new List<int>();
        protected static List<int> _leftExpandedUsers = new List<int>();
        protected static List<int> _rightExpandedGroups = new List<int>();
        protected static List<int> _rightExpandedUsers = new List<int>();
        protected static List<int> _leftCheckedTraining = new List<int>();
        protected static List<int> _rightCheckedTraining = new List<int>();

        /// <summary>
        /// Leaves the static selected-ID fields of the subclasses untouched, so selection is still
        /// restored after a clear.
        /// </summary>
        public static void ClearLeftStates()
        {
            _leftCheckedTraining.Clear();
            _leftExpandedGroups.Clear();
            _leftExpandedUsers.Clear();
        }
        public static void ClearRightStates()
        {
            _rightCheckedTraining.Clear();
            _rightExpandedGroups.Clear();
            _rightExpandedUsers.Clear();
        }
        private bool expanded;

        public bool IsExpanded
        {
            get { return expanded; }
            set
            {
                // Picks the list from the runtime subclass. Expanding a TreeTraining only sets the
                // field.
                if (this is TreeUserGroup)
                {
                    if (_isLeft)
                    {
                        if (value) // Set expanded states
                        {
                            // The Contains check keeps each ID at most once, so the single Remove
                            // on collapse drops it completely.
                            if (!_leftExpandedGroups.Contains((this as TreeUserGroup).Group.ID))
                                _leftExpandedGroups.Add((this as TreeUserGroup).Group.ID);
                        }
                        else
                            _leftExpandedGroups.Remove((this as TreeUserGroup).Group.ID);
                    }
                    else
                    {
                        if (value)
                        {
                            if (!_rightExpandedGroups.Contains((this as TreeUserGroup).Group.ID))
                                _rightExpandedGroups.Add((this as TreeUserGroup).Group.ID);
                        }
                        else
                            _rightExpandedGroups.Remove((this as TreeUserGroup).Group.ID);
                    }

                }
                else if (this is TreeUser)
                {
                    if (_isLeft)
                    {
                        if (value)
                        {
                            if (!_leftExpandedUsers.Contains((this as TreeUser).User.ID))
                                _leftExpandedUsers.Add((this as TreeUser).User.ID);
                        }
                        else
                            _leftExpandedUsers.Remove((this as TreeUser).User.ID);

                    }
                    else
                    {

                        if (value)
                        {
                            if (!_rightExpandedUsers.Contains((this as TreeUser).User.ID))
                                _rightExpandedUsers.Add((this as TreeUser).User.ID);
                        }
                        else
                            _rightExpandedUsers.Remove((this as TreeUser).User.ID);
                    }
                }
                
                // The backing field is updated after the list, even when the value has not
                // changed.
                expanded = value;
            }
        }
        private bool selected;

        public bool IsSelected
        {
            get { return selected; }
            // Selection is not written to any list; restoring it depends on fields such as
            // LeftSelectedGroup being set from outside.
            set { selected = value; }
        }
        protected bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {

                // Only training items record checked state; for groups and users only the field
                // changes.
                if (this is TreeTraining)
                {
                    if (_isLeft)
                    {
                        // Checking a training whose ID is already listed matches neither branch,
                        // so it is not added twice.
                        if (value && !_leftCheckedTraining.Contains((this as TreeTraining).Training.ID))
                        {
                            _leftCheckedTraining.Add((this as TreeTraining).Training.ID);
                        }
                        else if (!value)
                            _leftCheckedTraining.Remove((this as TreeTraining).Training.ID);

                    }
                    else
                    {
                        if (value && !_rightCheckedTraining.Contains((this as TreeTraining).Training.ID))
                        {
                            _rightCheckedTraining.Add((this as TreeTraining).Training.ID);
                        }
                        else if (!value)
                        {
                            _rightCheckedTraining.Remove((this as TreeTraining).Training.ID);
                        }
                    }
                }
                isChecked = value;
            }
        }
        /// <summary>
        /// Fixed by the constructor, and chooses which side's static lists and selected-ID fields
        /// this item reads and writes.
        /// </summary>
        protected bool _isLeft=false;

        public TreeObject(bool isLeft)
        {
            _isLeft = isLeft;
        }
    }

    //--------------------------------
    //	User group tree view object
    //--------------------------------
    class TreeUserGroup : TreeObject
    {
        private UserGroup _group;

        /// <summary>
        /// The starting value of -2 differs from the root group's ID of -1, so the root is not
        /// selected by default.
        /// </summary>
        public static int LeftSelectedGroup = -2;
        public static int RightSelectedGroup = -2;

        public TreeUserGroup(UserGroup group, bool isLeft)
            : base(isLeft)
        {
            _group = group;

            // The group with ID -1 always opens expanded. Going through the setter also puts -1
            // into that side's expanded list.
            if (group.ID == -1) // Root group
                IsExpanded = true;

            // Restoring through the setter re-adds the ID, which the Contains check turns into a
            // no-op.
            if ((_isLeft && TreeObject._leftExpandedGroups.Contains(group.ID)) || (!_isLeft && TreeObject._rightExpandedGroups.Contains(group.ID)))
                IsExpanded = true;
            if ((_isLeft && _group.ID == LeftSelectedGroup) || (!_isLeft && _group.ID == RightSelectedGroup))
                IsSelected = true;
        }

        public UserGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// A new list of new items on every read, subgroups first and then users. Each constructor
        /// restores its own state, and the object element type allows the two kinds to be mixed.
        /// </summary>
        public List<object> Children
        {
            get
            {
                List<object> ret = new List<object>();
                foreach (UserGroup ug in _group.SubGroups)
                {
                    ret.Add(new TreeUserGroup(ug, _isLeft));
                }
                foreach (GARVATRO.Database.User u in _group.Users)
                {
                    ret.Add(new TreeUser(u, _isLeft));
                }
                return ret;
            }
        }
        public string Name
        {
            get { return _group.Name; }
        }
    }
    //--------------------------
    //	User object for tree view
    //--------------------------
    class TreeUser : TreeObject
    {
        private GARVATRO.Database.User _user;

        public static int LeftSelectedUser = -1;
        public static int RightSelectedUser = -1;

        public TreeUser(GARVATRO.Database.User user, bool isLeft)
            : base(isLeft)
        {
            _user = user;
            if ((isLeft && TreeObject._leftExpandedUsers.Contains(user.ID)) || (!isLeft && TreeObject._rightExpandedUsers.Contains(user.ID)))
                IsExpanded = true;
            if ((isLeft && user.ID == LeftSelectedUser) || (!isLeft && user.ID == RightSelectedUser))
                IsSelected = true;
        }

        public GARVATRO.Database.User User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Like the group's Children, every read creates new TreeTraining items that restore their
        /// own selection and check state.
        /// </summary>
        public List<TreeTraining> Children
        {
            get
            {
                List<TreeTraining> ret = new List<TreeTraining>();

                foreach (GARVATRO.Database.Training t in _user.Trainings)
                {
                    ret.Add(new TreeTraining(t, _isLeft));
                }
                return ret;
            }
        }

        public string Name
        {
            get { return _user.ToString(); }
        }
    }
    //------------------------------------
    //	Training object for tree view
    //------------------------------------
    class TreeTraining : TreeObject
    {
        private GARVATRO.Database.Training _training;

        public static int LeftSelectedTraining = -1;
        public static int RightSelectedTraining = -1;

        public TreeTraining(GARVATRO.Database.Training training, bool isLeft)
            : base(isLeft)
        {
            _training = training;
            if ((_isLeft && training.ID == LeftSelectedTraining) || (!isLeft && training.ID == RightSelectedTraining))
                IsSelected = true;

            // Assigns the field directly and skips the IsChecked setter; the ID is already in the
            // list, so nothing needs adding.
            if ((isLeft && TreeObject._leftCheckedTraining.Contains(training.ID)) || (!isLeft && TreeObject._rightCheckedTraining.Contains(training.ID)))
                isChecked = true;

        }

        public GARVATRO.Database.Training Training
        {
            get { return _training; }
            set { _training = value; }
        }

        public string Name
        {
            // The creation time comes first in 24-hour yyyy-MM-dd HH:mm:ss form, 19 characters,
            // then a space and the name. Sorting by text therefore orders trainings by time.
            get { return _training.Created.ToString("yyyy-MM-dd HH:mm:ss") + " " + _training.Name; }
        }

    }
}
