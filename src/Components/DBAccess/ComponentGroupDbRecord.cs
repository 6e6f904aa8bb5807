/*
 * Converts between ComponentGroup objects and rows of the Groups table. The Field enum's names,
 * read in the static constructor, give the column list for the select, insert and update text, and
 * its ordinals index the row array read by GetComponentGroup. FillOleDbParameterCollection writes
 * a group's six values to a command in that enum order.
 */
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.Aec.OleDb64;
using System;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    public abstract class ComponentGroupDbRecord : DtlComponentDbRecordBase
    {
        /// <summary>
        /// Ordinals 0 to 5 index the row array, and the names give the columns and parameters in
        /// this order. The Group column holds the group's name, as the fill and read methods show.
        /// </summary>
        public enum Field
        {
            ID, 
            Parent, 
            Group, 
            PathKey, 
            SearchKey,
            Picture,
        };

        /// <summary>
        /// Clears the command's parameters and adds one per Field in enum order. Values go in as
        /// they are, with no DBNull mapping, and the method returns true.
        /// </summary>
        public static bool FillOleDbParameterCollection(ComponentGroup group, ref OleDbCommand command)
        {
            UtilityClass.GuardAgainstNullArguments("group", group);

            // OleDbParameterCollections are not well-ordered, so it is
            // strongly recommended to add the parameters in the correct order
            // at each add point.

            OleDbParameterCollection paramCollection = command.Parameters;
            paramCollection.Clear();

            paramCollection.AddWithValue(GetFieldName(Field.ID), group.Id);
            paramCollection.AddWithValue(GetFieldName(Field.Parent), group.ParentGroupId);
            paramCollection.AddWithValue(GetFieldName(Field.Group), group.Name);
            paramCollection.AddWithValue(GetFieldName(Field.PathKey), group.PathKey);
            paramCollection.AddWithValue(GetFieldName(Field.SearchKey), group.SearchKey);
            paramCollection.AddWithValue(GetFieldName(Field.Picture), group.Picture);
            
            return true;
        }

        
        public static string SelectAllFieldsStatement
        {
            get
            {
                return GetSelectAllFieldsCommand(tableName, fieldNames);
            }
        }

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

        
        /// <summary>
        /// DBNull becomes the replacement; any other non-string value throws InvalidCastException
        /// on the cast.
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
        /// ID, Parent and Group are cast directly, so DBNull there throws, while PathKey, SearchKey
        /// and Picture fall back to an empty string. Example: a row with a DBNull Picture yields a
        /// group whose Picture is "".
        /// </summary>
        public static ComponentGroup GetComponentGroup(Object[] values)
        {
            ComponentGroup group = new ComponentGroup();

            group.Id                 = (int)values[(int)ComponentGroupDbRecord.Field.ID];
            group.ParentGroupId      = (int)values[(int)ComponentGroupDbRecord.Field.Parent];
            group.Name               = (string)values[(int)ComponentGroupDbRecord.Field.Group];
            group.PathKey            = GetStringValue(values, ComponentGroupDbRecord.Field.PathKey,      string.Empty );
            group.SearchKey          = GetStringValue(values, ComponentGroupDbRecord.Field.SearchKey,      string.Empty );
            group.Picture            = GetStringValue(values, ComponentGroupDbRecord.Field.Picture, string.Empty);

            return group;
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


        static ComponentGroupDbRecord()    // explicit static constructor to tell C# compiler
        {                       // not to mark type as beforefieldinit
            tableName = "Groups";
            // Enum.GetNames returns the six names in declaration order, so fieldCount comes out as
            // 6.
            fieldNames = Enum.GetNames(typeof(Field));
            fieldCount = fieldNames.GetLength(0);
        }

        /// <summary>
        /// With the class abstract and this constructor protected, only a subclass can create an
        /// instance; every other member is static.
        /// </summary>
        protected ComponentGroupDbRecord()
        {
        }

        public static string GetFieldName(Field field)
        {
            return Enum.GetName(typeof(Field), field);
        }

        private static readonly string[]    fieldNames;
        private static readonly string      tableName;
        private static readonly int         fieldCount;
    }
}
