using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace editor
{
    /// <summary>
    /// The preset tree: a root folder holding folders and modules, shown as its only top item. The
    /// selection lives in the entries' isSelected, which the tree items are bound to.
    /// </summary>
    public partial class Library : UserControl
    {
        //
        //   PROPERTIES
        //
        public LibraryDelegate libraryDelegate { get; set; }

        /// <summary>
        /// A plain field, so getDescription can run on the auto-save timer thread.
        /// </summary>
        private Folder root;
        private LibraryEntry selectedEntry;

        /// <summary>
        /// The entry under the mouse press, and the one being dragged while DoDragDrop runs.
        /// </summary>
        private LibraryEntry pressedEntry;
        private LibraryEntry draggedEntry;
        private Point pressPoint;


        //
        //   INIT AND LOAD
        //
        public Library()
        {
            InitializeComponent();

            moduleCollection.library = this;
            setRoot(new Folder("Library"));
        }

        private void setRoot(Folder folder)
        {
            root = folder;
            treeView.ItemsSource = new List<Folder> { root };
        }

        /// <summary>
        /// Only a folder is a library; anything else leaves the current tree as it is.
        /// </summary>
        public bool loadXmlDescription(XmlEntry description)
        {
            if (description.type != XmlEntry.XML_TYPE.XML_TYPE_FOLDER)
            {
                return false;
            }
            setRoot(new Folder(description));
            return true;
        }

        public XmlEntry getDescription()
        {
            return root.getDescription();
        }


        //
        //   SELECTION
        //
        public LibraryEntry currentSelection()
        {
            return selectedEntry;
        }

        /// <summary>
        /// Marks the entry selected, so its bound tree item follows, and tells the delegate: the
        /// module, or null for a folder.
        /// </summary>
        private void select(LibraryEntry entry)
        {
            LibraryEntry previous = selectedEntry;
            selectedEntry = entry;
            setSelected(previous, false);
            setSelected(entry, true);

            if (libraryDelegate != null)
            {
                libraryDelegate.librarySelectionDidChange(entry as Module);
            }
        }

        private static void setSelected(LibraryEntry entry, bool value)
        {
            if (entry is Module)
            {
                ((Module)entry).isSelected = value;
            }
            else if (entry is Folder)
            {
                ((Folder)entry).isSelected = value;
            }
        }

        private void onSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selections made in code were already reported by select; a cleared selection is not
            // reported.
            if (e.NewValue != null && e.NewValue != selectedEntry)
            {
                select((LibraryEntry)e.NewValue);
            }
        }

        public void selectFirstModule()
        {
            Module module = firstModule(root);
            if (module != null)
            {
                select(module);
            }
        }

        /// <summary>
        /// Depth first, in the order of the entries.
        /// </summary>
        private static Module firstModule(Folder folder)
        {
            foreach (object entry in folder.entries)
            {
                if (entry is Module)
                {
                    return (Module)entry;
                }
                Module module = firstModule((Folder)entry);
                if (module != null)
                {
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// The delegate is not told, since the caller has made its own selection.
        /// </summary>
        public void unselectAll()
        {
            setSelected(selectedEntry, false);
            selectedEntry = null;
        }


        //
        //   EDITING
        //
        /// <summary>
        /// The folder that new entries go into: the selected one, else the root.
        /// </summary>
        private Folder targetFolder()
        {
            if (selectedEntry is Folder)
            {
                return (Folder)selectedEntry;
            }
            return root;
        }

        public void addEntry(Module module)
        {
            Folder folder = targetFolder();
            folder.entries.Add(module);
            module.libraryParentFolder = folder;
            folder.isExpanded = true;
            select(module);
        }

        private void onAdd(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = true;
        }

        private void onNewFolder(object sender, RoutedEventArgs e)
        {
            Folder folder = targetFolder();
            Folder newFolder = new Folder("New folder");
            folder.entries.Add(newFolder);
            newFolder.libraryParentFolder = folder;
            folder.isExpanded = true;
        }


        //
        //   DRAG AND DROP
        //
        /// <summary>
        /// The tree item holding a visual of the tree, or null.
        /// </summary>
        private static TreeViewItem itemFromElement(object element)
        {
            DependencyObject node = element as DependencyObject;
            while (node != null && !(node is TreeViewItem))
            {
                node = VisualTreeHelper.GetParent(node);
            }
            return (TreeViewItem)node;
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = itemFromElement(e.OriginalSource);
            pressedEntry = item != null ? (LibraryEntry)item.DataContext : null;
            pressPoint = e.GetPosition(treeView);
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            pressedEntry = null;
        }

        /// <summary>
        /// A module carries its description under "Module", the format a device slot takes; a
        /// folder can only move inside the tree.
        /// </summary>
        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || pressedEntry == null || draggedEntry != null)
            {
                return;
            }
            Vector move = e.GetPosition(treeView) - pressPoint;
            if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            DataObject data;
            if (pressedEntry is Module)
            {
                data = new DataObject("Module", ((Module)pressedEntry).getDescription());
            }
            else
            {
                data = new DataObject("Folder", pressedEntry);
            }

            // DoDragDrop returns when the drop is over.
            draggedEntry = pressedEntry;
            DragDrop.DoDragDrop(treeView, data, DragDropEffects.Move);
            draggedEntry = null;
            pressedEntry = null;
        }

        /// <summary>
        /// The folder under the drag that takes the dragged entry, or null: the target must be a
        /// folder, and a folder is never moved into itself or its own subfolders.
        /// </summary>
        private Folder dropFolder(DragEventArgs e)
        {
            TreeViewItem item = itemFromElement(e.OriginalSource);
            if (draggedEntry == null || item == null || !(item.DataContext is Folder))
            {
                return null;
            }
            Folder folder = (Folder)item.DataContext;
            if (draggedEntry is Folder && ((Folder)draggedEntry).containsFolder(folder))
            {
                return null;
            }
            return folder;
        }

        private void onDragOver(object sender, DragEventArgs e)
        {
            e.Effects = dropFolder(e) != null ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void onDrop(object sender, DragEventArgs e)
        {
            Folder folder = dropFolder(e);
            if (folder != null)
            {
                Folder parent = draggedEntry.libraryParentFolder;
                parent.entries.Remove(draggedEntry);
                folder.entries.Add(draggedEntry);
                draggedEntry.libraryParentFolder = folder;
                // Removing a selected item can move the tree's selection, so it is set again.
                select(draggedEntry);
            }
            e.Handled = true;
        }
    }
}
