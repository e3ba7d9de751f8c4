// Stand-in for DAO, the COM library through which Access keeps the properties of tables and fields
// (Caption, InputMask, ValidationRule, Format...). There is no COM here: this reads the same saved
// properties with mdbtools' mdb-prop.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace DAO
{
    public class DBEngine
    {
        /// <summary>Opens the database read-only; the other arguments are not used.</summary>
        public Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect)
        {
            MdbTools.Run("mdb-ver", Name);
            return new Database(Name);
        }
    }

    public class DBEngineClass : DBEngine
    {
    }

    public class Database
    {
        internal Database(string file)
        {
            TableDefs = new TableDefs(file);
        }

        public TableDefs TableDefs { get; private set; }

        public void Close()
        {
        }
    }

    public class TableDefs
    {
        private readonly string file;

        internal TableDefs(string file)
        {
            this.file = file;
        }

        public TableDef this[string name]
        {
            get { return new TableDef(MdbTools.Properties(file, name)); }
        }
    }

    public class TableDef
    {
        internal TableDef(Dictionary<string, Dictionary<string, string>> owners)
        {
            Fields = owners.Where(owner => owner.Key != "(none)")
                .Select(owner => new Field(owner.Key, new Properties(owner.Value))).ToList();
        }

        public List<Field> Fields { get; private set; }
    }

    public class Field
    {
        internal Field(string name, Properties properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; private set; }

        public Properties Properties { get; private set; }
    }

    public class Properties
    {
        private readonly Dictionary<string, string> values;

        internal Properties(Dictionary<string, string> values)
        {
            this.values = values;
        }

        /// <summary>A property that was never set is not there, and asking for it throws.</summary>
        public Property this[string name]
        {
            get
            {
                string value;
                if (!values.TryGetValue(name, out value))
                {
                    throw new InvalidOperationException("Property not found.");
                }
                return new Property(value);
            }
        }
    }

    public class Property
    {
        internal Property(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
