/*
 * Converts between Component objects and rows of the Components table. The Field enum is the one
 * column list: its names, read once in the static constructor, feed the select, insert and update
 * command text built by the base class, and its ordinals index the row array that GetComponent
 * reads. FillOleDbParameterCollection writes a component's values into a command's parameters in
 * that same enum order. GetComponent reads a row back the other way, with DateTime.MinValue and
 * DBNull standing in for each other on the two date columns.
 */
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.Aec.OleDb64;
using System;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    public class ComponentDbRecord : DtlComponentDbRecordBase
    {
        /// <summary>
        /// Replaces the command's parameters with one per Field, each named by GetFieldName and
        /// added in enum order, so the command text must list its columns in that same order. The
        /// method has no failing path of its own and returns true.
        /// </summary>
        public static bool FillOleDbParameterCollection(Component component, ref OleDbCommand command)
        {
            UtilityClass.GuardAgainstNullArguments("component", component);

            // OleDbParameterCollections are not well-ordered, so it is
            // strongly recommended to add the parameters in the correct order
            // at each add point.

            OleDbParameterCollection paramCollection = command.Parameters;
            // Clearing first lets one command be refilled for each record; without it the new
            // values would be appended after the ones from the previous call.
            paramCollection.Clear();

            paramCollection.AddWithValue(GetFieldName(Field.ID), component.Id);
            paramCollection.AddWithValue(GetFieldName(Field.Group), component.ParentGroupId);
            paramCollection.AddWithValue(GetFieldName(Field.Name), component.Name);
            paramCollection.AddWithValue(GetFieldName(Field.Description), component.Description);
            paramCollection.AddWithValue(GetFieldName(Field.Author), component.Author);
            paramCollection.AddWithValue(GetFieldName(Field.URL), component.Url);
            // DateTime.MinValue marks an unset date and is stored as DBNull. GetComponent maps
            // DBNull back to MinValue, so the round trip keeps the date unset.
            if (component.DateCreated == DateTime.MinValue)
            {
                paramCollection.AddWithValue(GetFieldName(Field.DateCreated), DBNull.Value);
            }
            else
            {
                paramCollection.AddWithValue(GetFieldName(Field.DateCreated), component.DateCreated);
            }

            if (component.DateModified == DateTime.MinValue)
            {
                paramCollection.AddWithValue(GetFieldName(Field.DateModified), DBNull.Value);
            }
            else
            {
                paramCollection.AddWithValue(GetFieldName(Field.DateModified), component.DateModified);
            }
            paramCollection.AddWithValue(GetFieldName(Field.TableName), component.TableName);
            paramCollection.AddWithValue(GetFieldName(Field.Keynote), component.KeynoteKey);
            paramCollection.AddWithValue(GetFieldName(Field.SubComponentKey), component.SubComponentKey);
            paramCollection.AddWithValue(GetFieldName(Field.RecipeSpec), component.RecipeSpec);
            paramCollection.AddWithValue(GetFieldName(Field.SearchKey), component.SearchKey);
            paramCollection.AddWithValue(GetFieldName(Field.Units), component.Units);
            paramCollection.AddWithValue(GetFieldName(Field.Picture), component.Picture);
            return true;
        }

        /// <summary>
        /// Builds a Component from one row whose values sit at the Field ordinals, e.g. values[13]
        /// is Units. ID, Group and Name are cast directly, so a DBNull in any of them throws
        /// InvalidCastException, while text columns fall back to an empty string and Units falls
        /// back to 0.
        /// </summary>
        public static Component GetComponent(Object[] values)
        {
            Component component = new Component();
            
            component.Id                  = (int)values[(int)Field.ID];
            component.ParentGroupId       = (int)values[(int)Field.Group];
            component.Name                = (string)values[(int)Field.Name];
            component.Author              = GetStringValue(values, Field.Author,         string.Empty );
            component.Description         = GetStringValue(values, Field.Description,    string.Empty );
            component.Url                 = GetStringValue(values, Field.URL,            string.Empty );
            component.DateCreated         =  values[(int)Field.DateCreated] is DBNull ?  DateTime.MinValue : (DateTime)values[(int)Field.DateCreated];
            component.DateModified        =  values[(int) Field.DateModified] is DBNull ?  DateTime.MinValue : (DateTime)values[(int)Field.DateModified];
            component.SearchKey           = GetStringValue(values, Field.SearchKey,      string.Empty );
            component.TableName           = GetStringValue(values, Field.TableName,      string.Empty );
            component.KeynoteKey          = GetStringValue(values, Field.Keynote,        string.Empty );
            component.SubComponentKey     = GetStringValue(values, Field.SubComponentKey, string.Empty );
            component.RecipeSpec          = GetStringValue(values, Field.RecipeSpec,      string.Empty );
            component.Units               = values[(int) Field.Units] is DBNull ? 0 : (int)values[(int)ComponentDbRecord.Field.Units];
            component.Picture             = GetStringValue(values, Field.Picture,         string.Empty );

            return component;
        }

        /// <summary>
        /// Returns the replacement for DBNull and otherwise casts, so a non-string value in a text
        /// column throws InvalidCastException.
        /// </summary>
        private static string GetStringValue(
            Object[] values, Field field, string dbNullReplacement)
        {
            Object value = values[(int)field];
            if (value is DBNull)
            {
                return dbNullReplacement;
            }
            return (string)value;
        }

        /// <summary>
        /// Declaration order is the column order. Ordinals 0 to 14 index the row array, and
        /// Enum.GetNames yields these names in the same order for the command text and the
        /// parameters. Reordering or inserting a member therefore shifts all three together.
        /// </summary>
        public enum Field
        {
            ID,
            Group,
            Name,
            Description,
            Author,
            URL,
            DateCreated,
            DateModified,
            TableName,
            Keynote,
            SubComponentKey,
            RecipeSpec,
            SearchKey,
            Units,
            Picture,
        };
        
        /// <summary>
        /// Rebuilt on each access by the base class from the table name and the field names in enum
        /// order.
        /// </summary>
        public static string SelectAllFieldsStatement
        {
            get
            {
                return GetSelectAllFieldsCommand(tableName, fieldNames);
            }
        }

        /// <summary>
        /// Number of Field members, 15, computed once in the static constructor.
        /// </summary>
        public static int FieldCount
        {
            get
            {
                return fieldCount;
            }
        }

        public static string TableName
        {
            get
            {
                return tableName;
            }
        }

        public static string ParameterizedInsertCommand
        {
            get
            {
                return GetParameterizedInsertCommand(tableName, fieldNames);
            }
        }
        
        public static string ParameterizedUpdateCommand
        {
            get
            {
                return GetParameterizedUpdateCommand(tableName, fieldNames);
            }
        }

        static ComponentDbRecord()    // explicit static constructor to tell C# compiler
        {                       // not to mark type as beforefieldinit
            // Enum.GetNames orders names by value, which for this enum is declaration order, so
            // fieldNames[i] names the column at ordinal i.
            fieldNames = Enum.GetNames(typeof(Field));
            tableName = "Components";
            fieldCount = fieldNames.GetLength(0);
        }

        /// <summary>
        /// The member's name doubles as the parameter name, e.g. Field.URL gives "URL"; a value
        /// outside the enum gives null.
        /// </summary>
        public static string GetFieldName(Field field)
        {
            return Enum.GetName(typeof(Field), field);
        }

        private static readonly string[]    fieldNames;
        private static readonly string      tableName;
        private static readonly int         fieldCount;
    }
}
