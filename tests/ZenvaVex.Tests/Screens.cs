using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using Ixmemex.DataControllers.FileControllers;
using UriosCommon;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Tests
{
    /// <summary>What the screen tests share: a screen's private fields and controls, a window to show a control in, and the container the program builds at its start.</summary>
    internal static class Screens
    {
        /// <summary>A private field of the control, or of one of its base classes.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>The control's controls, and theirs, all the way down.</summary>
        public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Shows the control in a window of its own, so it builds itself on its first paint.</summary>
        public static Form Host(Control control)
        {
            var form = new Form { Width = 1200, Height = 800 };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            control.Refresh();
            Application.DoEvents();
            return form;
        }

        /// <summary>The Autofac container as Program.Main builds it, where no test built it yet.</summary>
        public static void UseContainer()
        {
            if (GlobalMethods.AutofacContainer != null) return;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(LocalConfig.Instance);
            builder.RegisterInstance(Configuration.Instance);
            builder.RegisterType<FileController>().SingleInstance().AsSelf();
            GlobalMethods.AutofacContainer = builder.Build();
        }
    }
}
