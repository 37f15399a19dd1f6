/*
 * Stand-in for the host editor's HavokAssembly: its node model (files, clips, triggers, events,
 * payloads and the reference lists between them), its undo groups, config, message pump, selection
 * and object picker. Only the members that LanroRen and the example use.
 */
namespace HavokAssembly
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public enum hkClassEnum
    {
        hkEvent,
        hkCustomEventPayload
    }

    /// <summary>
    /// An item of a file; OwnerObj is the node that the item stands for.
    /// </summary>
    public interface hkIRefFileItem
    {
        object OwnerObj { get; }
    }

    /// <summary>
    /// A named node of a file. ParentNodes holds the nodes that reference this one, in the order
    /// they were added, and ParentFile holds the file the node belongs to.
    /// </summary>
    public class hkBaseNode : hkIRefFileItem
    {
        public hkBaseNode(string name, hkRefFile file)
        {
            Name = name;
            ParentNodes = new hkRefList<hkBaseNode>(this);
            ParentFile = new hkRefList<hkRefFile>(this);
            if (file != null)
            {
                ParentFile.AddRef(file.ParentNodes);
            }
        }

        public string Name { get; set; }
        public hkRefList<hkBaseNode> ParentNodes { get; private set; }
        public hkRefList<hkRefFile> ParentFile { get; private set; }

        public object OwnerObj
        {
            get { return this; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A file; its items are the nodes that reference it.
    /// </summary>
    public class hkRefFile : hkBaseNode
    {
        public hkRefFile(string name) : base(name, null)
        {
        }

        /// <summary>
        /// The file's items of the given type with the given name, or with any name for "".
        /// </summary>
        public List<hkIRefFileItem> EnumItems(Type type, string name, int minCount, int maxCount)
        {
            List<hkIRefFileItem> items = new List<hkIRefFileItem>();
            for (int i = 0; i < ParentNodes.RefCount; i++)
            {
                hkBaseNode node = ParentNodes.QuickDeref(i);
                if (type.IsInstanceOfType(node) && (name == "" || node.Name == name))
                {
                    items.Add(node);
                }
            }
            return items;
        }
    }

    public class hkEvent : hkBaseNode
    {
        public hkEvent(string name, hkRefFile file) : base(name, file)
        {
        }
    }

    public class hkCustomEventPayload : hkBaseNode
    {
        public hkCustomEventPayload(string name, hkRefFile file) : base(name, file)
        {
        }
    }

    public class hkClip : hkBaseNode
    {
        public hkClip(string name, hkRefFile file) : base(name, file)
        {
            Triggers = new hkRefList<hkEventTrigger>(this);
        }

        public hkRefList<hkEventTrigger> Triggers { get; private set; }
    }

    public class hkEventTrigger : hkBaseNode
    {
        public hkEventTrigger(string name, hkRefFile file) : base(name, file)
        {
            Event = new hkRefList<hkEvent>(this);
            EventPayload = new hkRefList<hkCustomEventPayload>(this);
        }

        public hkRefList<hkEvent> Event { get; private set; }
        public hkRefList<hkCustomEventPayload> EventPayload { get; private set; }
        public float Time { get; set; }
        public bool UseRelativeToEnd { get; set; }
        public bool UseAcyclic { get; set; }
    }

    /// <summary>
    /// The references that one node holds to other nodes; each reference is mirrored in the
    /// target's ParentNodes.
    /// </summary>
    public class hkRefList<T> where T : hkBaseNode
    {
        private readonly hkBaseNode m_Owner;
        private readonly List<T> m_Targets = new List<T>();

        public hkRefList(hkBaseNode owner)
        {
            m_Owner = owner;
        }

        public int RefCount
        {
            get { return m_Targets.Count; }
        }

        /// <summary>
        /// The target at index i, or null when there is none.
        /// </summary>
        public T QuickDeref(int i)
        {
            return (i >= 0 && i < m_Targets.Count) ? m_Targets[i] : null;
        }

        public hkIRefFileItem GetRef(int i)
        {
            return m_Targets[i];
        }

        /// <summary>
        /// Adds a reference to the node that owns targetParents, and its back-reference.
        /// </summary>
        public void AddRef(hkRefList<hkBaseNode> targetParents)
        {
            m_Targets.Add((T)targetParents.m_Owner);
            targetParents.m_Targets.Add(m_Owner);
        }

        /// <summary>
        /// Removes the reference and its back-reference; while auto-deleting, a target left with no
        /// references leaves its file.
        /// </summary>
        public void RemoveRefAt(int i)
        {
            T target = m_Targets[i];
            m_Targets.RemoveAt(i);
            target.ParentNodes.m_Targets.Remove(m_Owner);
            if (hkRefUtils.AutoDeleting && target.ParentNodes.RefCount == 0)
            {
                target.ParentFile.ClearRefs();
            }
        }

        public void ClearRefs()
        {
            while (m_Targets.Count > 0)
            {
                RemoveRefAt(m_Targets.Count - 1);
            }
        }
    }

    /// <summary>
    /// Orders file items by name.
    /// </summary>
    public class hkIRefFileItemComparer : IComparer<hkIRefFileItem>
    {
        public int Compare(hkIRefFileItem a, hkIRefFileItem b)
        {
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }

    /// <summary>
    /// Undo groups, which nest and must close in the order they opened.
    /// </summary>
    public static class hkUndoSystem
    {
        private static readonly Stack<string> s_Groups = new Stack<string>();

        public static void BeginGroup(string name)
        {
            s_Groups.Push(name);
        }

        public static void EndGroup(string name)
        {
            if (s_Groups.Count == 0 || s_Groups.Pop() != name)
            {
                throw new InvalidOperationException("Undo group closed out of order: " + name);
            }
        }
    }

    public static class hkRefUtils
    {
        private static int s_AutoDeleting;

        public static bool AutoDeleting
        {
            get { return s_AutoDeleting > 0; }
        }

        public static void SetProp(object obj, string name, object value)
        {
            obj.GetType().GetProperty(name).SetValue(obj, value, null);
        }

        public static void BeginAutoDeleting()
        {
            s_AutoDeleting++;
        }

        public static void EndAutoDeleting()
        {
            s_AutoDeleting--;
        }
    }

    /// <summary>
    /// Delivers a broadcast message to every receiver.
    /// </summary>
    public static class hkMessagePump
    {
        public delegate object Callback(object sender, string message, object parm1, object parm2, object parm3);

        private static readonly List<Callback> s_Receivers = new List<Callback>();

        public static void AddReceiver(Callback receiver)
        {
            s_Receivers.Add(receiver);
        }

        public static void RemoveReceiver(Callback receiver)
        {
            s_Receivers.Remove(receiver);
        }

        public static void Broadcast(object sender, string message, object parm1, object parm2, object parm3)
        {
            foreach (Callback receiver in s_Receivers.ToArray())
            {
                receiver(sender, message, parm1, parm2, parm3);
            }
        }
    }

    /// <summary>
    /// The editor's settings; an edit is broadcast as "ConfigEdited" with the key.
    /// </summary>
    public class hkConfig
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public object GetValue(string key)
        {
            object value;
            return m_Values.TryGetValue(key, out value) ? value : null;
        }

        public void SetValue(string key, object value)
        {
            m_Values[key] = value;
            hkMessagePump.Broadcast(this, "ConfigEdited", key, value, null);
        }
    }

    public static class hkDataStore
    {
        public static readonly hkConfig Config = new hkConfig();

        /// <summary>
        /// Makes obj the editor's selection and broadcasts "SelectionChanged" with it.
        /// </summary>
        public static void SelectSingleObject(object sender, object obj)
        {
            hkMessagePump.Broadcast(sender, "SelectionChanged", obj, null, null);
        }

        /// <summary>
        /// The dragged node when it is of the given type, else null.
        /// </summary>
        public static hkBaseNode GetFilteredDraggedObject(DragEventArgs e, Type type, hkBaseNode target, bool allowReplace, bool dropping)
        {
            foreach (string format in e.Data.GetFormats())
            {
                object o = e.Data.GetData(format);
                if (type.IsInstanceOfType(o))
                {
                    return (hkBaseNode)o;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The editor's object picker: a list of a file's items with OK and Cancel.
    /// </summary>
    public class hkSelectObjectsForm : Form
    {
        public ListBox TargetList = new ListBox();
        public List<hkIRefFileItem> OldSelectionTargets = new List<hkIRefFileItem>();
        public List<hkIRefFileItem> NewSelectionTargets = new List<hkIRefFileItem>();

        public hkSelectObjectsForm(string title, bool multiSelect, bool allowNone, bool showFilter, hkClassEnum type, hkRefFile file)
        {
            Text = title;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Name = "ok";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Name = "cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Dock = DockStyle.Bottom;
            TargetList.Dock = DockStyle.Fill;
            Controls.Add(TargetList);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Load += delegate
            {
                foreach (hkIRefFileItem item in OldSelectionTargets)
                {
                    TargetList.SelectedItem = item;
                }
            };
            FormClosing += delegate
            {
                if (DialogResult == DialogResult.OK)
                {
                    foreach (object item in TargetList.SelectedItems)
                    {
                        NewSelectionTargets.Add((hkIRefFileItem)item);
                    }
                }
            };
        }

        public static void AppendList(ListBox listBox, List<hkIRefFileItem> items)
        {
            foreach (hkIRefFileItem item in items)
            {
                listBox.Items.Add(item);
            }
        }

        /// <summary>
        /// Picks one of the parent's file items of childType; on OK it becomes the only reference
        /// in refs and true is returned.
        /// </summary>
        public static bool PickAndAssignSingleChild<T>(string parentLabel, hkBaseNode parent, string childLabel, hkRefList<T> refs, hkClassEnum type, Type childType, bool allowNone) where T : hkBaseNode
        {
            hkRefFile file = parent.ParentFile.QuickDeref(0);
            hkSelectObjectsForm dlg = new hkSelectObjectsForm("Select " + childLabel + " for " + parentLabel, false, allowNone, true, type, file);
            List<hkIRefFileItem> items = file.EnumItems(childType, "", 1, 1);
            items.Sort(new hkIRefFileItemComparer());
            AppendList(dlg.TargetList, items);
            if (refs.QuickDeref(0) != null)
            {
                dlg.OldSelectionTargets.Add(refs.GetRef(0));
            }
            bool picked = dlg.ShowDialog() == DialogResult.OK && dlg.NewSelectionTargets.Count > 0;
            if (picked)
            {
                refs.ClearRefs();
                refs.AddRef(((hkBaseNode)dlg.NewSelectionTargets[0].OwnerObj).ParentNodes);
            }
            dlg.Dispose();
            return picked;
        }
    }
}
