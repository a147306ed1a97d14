/*
 * Stand-in for Dapper.Contrib, which no package registry here serves. It holds only what
 * TimingDb and its model call: the Key, ExplicitKey and Table attributes, TableNameMapper, and
 * Get, GetAll, Insert and Update, built on Dapper with parameters. A [Key] is left to the
 * database and read back with SQLite's last_insert_rowid(); an [ExplicitKey] is written as given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class SqlMapperExtensions
    {
        /// <summary>
        /// When set, it names the table of every type; else [Table], else the type's name plus "s".
        /// </summary>
        public static Func<Type, string> TableNameMapper { get; set; }

        public static T Get<T>(this IDbConnection connection, object id) where T : class
        {
            return connection.QueryFirstOrDefault<T>($"select * from {TableName(typeof(T))} where {KeyOf(typeof(T)).Name} = @id", new { id });
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection) where T : class
        {
            return connection.Query<T>($"select * from {TableName(typeof(T))}");
        }

        /// <summary>
        /// Returns the new id of a [Key] entity, written back to it, else the rows inserted.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entity) where T : class
        {
            var generated = Columns(typeof(T)).FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), false));
            var names = Columns(typeof(T)).Where(p => p != generated).Select(p => p.Name).ToList();
            var sql = $"insert into {TableName(typeof(T))} ({string.Join(", ", names)}) values ({string.Join(", ", names.Select(n => "@" + n))})";
            if (generated == null)
                return connection.Execute(sql, entity);

            var id = connection.ExecuteScalar<long>(sql + "; select last_insert_rowid();", entity);
            generated.SetValue(entity, Convert.ChangeType(id, generated.PropertyType));
            return id;
        }

        /// <summary>
        /// True when a row with the entity's key was changed.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
        {
            var key = KeyOf(typeof(T));
            var sets = Columns(typeof(T)).Where(p => p != key).Select(p => $"{p.Name} = @{p.Name}");
            return connection.Execute($"update {TableName(typeof(T))} set {string.Join(", ", sets)} where {key.Name} = @{key.Name}", entity) > 0;
        }

        static string TableName(Type type)
        {
            if (TableNameMapper != null)
                return TableNameMapper(type);
            var table = type.GetCustomAttribute<TableAttribute>();
            return table != null ? table.Name : type.Name + "s";
        }

        static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite);
        }

        // Only the property's own attributes count, so an override can change the kind of key.
        static PropertyInfo KeyOf(Type type)
        {
            return Columns(type).First(p => p.IsDefined(typeof(KeyAttribute), false) || p.IsDefined(typeof(ExplicitKeyAttribute), false));
        }
    }
}
