/*
 * Gives the tests a fresh database, reflective access to private members and automatic answers to
 * message boxes. NewDatabase writes a new path into Common's private static _databasePath, so it
 * must come before Exec and AddTask, which each open their own connection through
 * Common.OpenDBConnection and so reach that file. MessageBoxes polls the open forms and closes
 * each visible message box with one fixed answer.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraroLin.Sertify1CWin.MobileClient;

namespace BraroLin.Tests.Client007
{
    using Common = BraroLin.Sertify1CWin.MobileClient.Common;

    /// <summary>Test helpers for 007: a fresh database per test, private members, message boxes.</summary>
    static class Client007
    {
        /// <summary>
        /// Static is needed for the fields of Common and Settings, NonPublic for the private
        /// controls and handlers the tests reach.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>Points Common at a new database file in a temporary folder (created on first open).</summary>
        public static string NewDatabase()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a folder of
            // its own.
            string dir = Path.Combine(Path.GetTempPath(), "client007-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "Sertify1CWin.sdf");
            typeof(Common).GetField("_databasePath", Any).SetValue(null, path);
            return path;
        }

        public static object Exec(string sql)
        {
            using (SqlCeConnection connection = Common.OpenDBConnection())
            using (SqlCeCommand command = new SqlCeCommand(sql, connection))
                return command.ExecuteScalar();
        }

        public static void AddTask(string barcode, string name, double price, double quantity, string itemId = null)
        {
            using (SqlCeConnection connection = Common.OpenDBConnection())
            using (SqlCeCommand command = new SqlCeCommand(@"INSERT INTO Tasks(DBNumber, Barcode, Name, Price, Quantity, ItemId)
                VALUES(0, @Barcode, @Name, @Price, @Quantity, @ItemId)", connection))
            {
                command.Parameters.Add("@Barcode", barcode);
                command.Parameters.Add("@Name", name);
                command.Parameters.Add("@Price", price);
                command.Parameters.Add("@Quantity", quantity);
                // A missing item code is written as NULL.
                command.Parameters.Add("@ItemId", (object)itemId ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        public static object Get(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo field = type.GetField(name, Any);
            // With no field of that name it falls back to a property; if neither exists,
            // GetProperty gives null and the call throws NullReferenceException.
            return field != null ? field.GetValue(target) : type.GetProperty(name, Any).GetValue(target, null);
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            // Fields only, no properties; a Type as target means a static field, set with a null
            // instance.
            type.GetField(name, Any).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // The first method with that name and argument count wins, so overloads with the same
            // count are not told apart; private methods of base classes are not searched.
            return target.GetType().GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);
        }
    }

    /// <summary>
    /// Answers every message box that opens while it lives, and keeps their texts.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks through the message loop, so boxes are answered only while a
        /// loop runs, such as the one a modal box runs itself; it checks every 50 ms.
        /// </summary>
        readonly Timer _timer = new Timer { Interval = 50 };
        public readonly List<string> Texts = new List<string>();

        public MessageBoxes(DialogResult answer)
        {
            _timer.Tick += delegate
            {
                // ToList copies the list first, because closing a box removes it from
                // Application.OpenForms while the loop runs.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                    {
                        Texts.Add((string)Client007.Get(form, "msgbox_text"));
                        // Setting DialogResult ends the box's modal loop, and the code that showed
                        // it receives this answer.
                        form.DialogResult = answer;
                    }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
