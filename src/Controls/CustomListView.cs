using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// List view with an action mode: a long press on an item enters it and shows the
    /// left and right action menus; ActionModeDismissalTriggered leaves it.
    /// </summary>
    public class CustomListView : ListView
    {
        readonly List<View> _leftActionMenus = new List<View>();
        readonly List<View> _rightActionMenus = new List<View>();

        // Event that is raised when action mode starts.
        public event EventHandler ActionModeInvoked;

        // Event that is raised when action mode ends.
        public event EventHandler ActionModeDismissed;

        // Event that is raised when an item is long pressed.
        public event EventHandler<ItemTappedEventArgs> ItemLongPressed;

        // Call to leave action mode.
        public EventHandler ActionModeDismissalTriggered { get; set; }

        // Gets a value indicating whether the list is in action mode.
        public bool IsActionMode { get; private set; }

        // Gets the menus shown on the left of the action bar in action mode.
        public IReadOnlyList<View> LeftActionMenus => _leftActionMenus;

        // Gets the menus shown on the right of the action bar in action mode.
        public IReadOnlyList<View> RightActionMenus => _rightActionMenus;

        public CustomListView()
        {
            // Held as a settable handler so it can be wired to other events; by default it only
            // leaves action mode, and does nothing outside it.
            ActionModeDismissalTriggered = (sender, e) => DismissActionMode();
        }

        /// <summary>
        /// Menus are only kept in order here; this class does not display them.
        /// </summary>
        public void AddLeftActionMenu(View view)
        {
            _leftActionMenus.Add(view);
        }

        public void AddRightActionMenu(View view)
        {
            _rightActionMenus.Add(view);
        }

        // Does what a long press on the item's row does: enters action mode and raises ItemLongPressed.
        public void NotifyItemLongPressed(object item)
        {
            // A long press while already in action mode raises ItemLongPressed but not
            // ActionModeInvoked again.
            if (!IsActionMode)
            {
                IsActionMode = true;
                ActionModeInvoked?.Invoke(this, EventArgs.Empty);
            }

            // No row group is known here, so the group argument is null and only the item is
            // passed.
            ItemLongPressed?.Invoke(this, new ItemTappedEventArgs(null, item));
        }

        void DismissActionMode()
        {
            if (!IsActionMode)
            {
                return;
            }

            IsActionMode = false;
            ActionModeDismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
