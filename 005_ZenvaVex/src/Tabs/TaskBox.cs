using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Tabs
{
    /// <summary>
    /// A captioned box on a tab's side panel that lists tasks (links) or filter controls one under
    /// the other and grows with them. AddTask returns the index the tab uses to change the task.
    /// </summary>
    internal class TaskBox : NorlaniaControlBox
    {
        private readonly List<Control> _tasks = new List<Control>();

        public TaskBox(string caption)
        {
            Caption = caption;
            Height = InnerTop + _y5;
        }

        public Control this[int index] => _tasks[index];

        public int Count => _tasks.Count;

        public int AddTask(string text, EventHandler onClick)
        {
            var link = new LinkLabel { Text = text, AutoSize = false, Height = _y20, LinkBehavior = LinkBehavior.HoverUnderline };
            link.LinkClicked += (sender, e) => onClick(sender, e);
            return AddTask(link);
        }

        public int AddTask(Control control)
        {
            control.Left = InnerLeft;
            control.Top = Height - _y5;
            if (control is LinkLabel) control.Width = InnerWidth;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(control);
            _tasks.Add(control);
            Height = control.Bottom + _y2 + _y5;
            return _tasks.Count - 1;
        }
    }
}
