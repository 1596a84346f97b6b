using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace SpinWorks
{
    /// <summary>
    /// One of the workspaces (WS1 to WS7): a data set with its parameters. It starts with the
    /// objects the program works on; save keeps a copy of a data set of its own, and restore
    /// returns it into the objects the program works on.
    /// </summary>
    public class WorkSpace
    {
        public bool has_data;           // a data set has been opened in this workspace
        public global_par gp;
        public data_par p;
        public data_par q;
        public data_par p_f1;
        public data_par q_f1;
        public sim_par sp;

        public WorkSpace(global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1, sim_par sp)
        {
            this.gp = gp;
            this.p = p;
            this.q = q;
            this.p_f1 = p_f1;
            this.q_f1 = q_f1;
            this.sp = sp;
        }

        /// <summary>
        /// Keeps a copy of the given data set, so later work on those objects leaves this
        /// workspace's data as it was.
        /// </summary>
        public void save(global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1, sim_par sp)
        {
            this.gp = (global_par)copy(gp);
            this.p = (data_par)copy(p);
            this.q = (data_par)copy(q);
            this.p_f1 = (data_par)copy(p_f1);
            this.q_f1 = (data_par)copy(q_f1);
            this.sp = (sim_par)copy(sp);
        }

        /// <summary>
        /// Copies this workspace's data set into the given objects, so everything that holds them
        /// sees it. The workspace keeps its own copy.
        /// </summary>
        public void restore(global_par gp, data_par p, data_par q, data_par p_f1, data_par q_f1, sim_par sp)
        {
            copy_fields(this.gp, gp);
            copy_fields(this.p, p);
            copy_fields(this.q, q);
            copy_fields(this.p_f1, p_f1);
            copy_fields(this.q_f1, q_f1);
            copy_fields(this.sp, sp);
        }

        /// <summary>Sets every field of to a copy of the same field of from.</summary>
        static void copy_fields(object from, object to)
        {
            if (from == to)
                return;
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(to, copy(f.GetValue(from)));
                }
            }
        }

        /// <summary>
        /// A copy of value that shares nothing the program changes in place: arrays are copied,
        /// and so are the program's own data objects (peaks, integrals, traces, contour levels,
        /// shifts...), also inside arrays. Strings, colours and library objects are shared.
        /// </summary>
        static object copy(object value)
        {
            if (value == null)
                return null;
            Type t = value.GetType();
            if (t.IsArray)
            {
                Array a = (Array)((Array)value).Clone();
                if (a.Rank == 1 && is_data_class(t.GetElementType()))
                {
                    for (int k = 0; k < a.Length; k++)
                        a.SetValue(copy(a.GetValue(k)), k);
                }
                return a;
            }
            if (is_data_class(t))
            {
                object c = FormatterServices.GetUninitializedObject(t);
                copy_fields(value, c);
                return c;
            }
            return value;
        }

        /// <summary>A class of this program that holds data, not a form or other component.</summary>
        static bool is_data_class(Type t)
        {
            return t.IsClass && t.Namespace == typeof(WorkSpace).Namespace &&
                !typeof(Component).IsAssignableFrom(t);
        }
    }
}
