/*
 * Reads and writes the Fingerprint table through a DataBaseAccessManagerBase passed in by the
 * caller, whose connection must already be open. GetFingerprint loads one row into a
 * DtlDbFingerprint, SetFingerprintGuid changes the GUID of row 1, and UpdateFingerprintInfo writes
 * a fingerprint's fields back through UpdateRecord.
 */
using System;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.Aec.OleDb64;

namespace Autodesk.ADT.AecDtlDbLib.DBAccess
{
	public class FingerprintDataManager
	{
		#region Instance Variables

		private readonly DataBaseAccessManagerBase db;

		#endregion

		#region Constructors and Destructors

		public FingerprintDataManager(DataBaseAccessManagerBase _db)
		{
			UtilityClass.GuardAgainstNullArguments("_db", _db);
			db = _db;
		}

		#endregion

		#region Public Methods

			public DtlDbFingerprint GetFingerprint(int recordId)
			{
				// The column layout is read first so that DtlDbFingerprint knows which fields
				// SetData will fill.
				ColumnDataContainer columnInfo = db.GetColumnInfo("fingerprint");
				DtlDbFingerprint fingerprint = new DtlDbFingerprint(columnInfo);

				string queryString = 
					string.Format("SELECT * FROM Fingerprint WHERE [ID] = {0};", 
					recordId.ToString());

				MapStringToObj results =  db.GetSingleRowMappedData(queryString);
                if (results == null || results.Count == 0)
                    return null;
				fingerprint.SetData(results);
				string displayName = fingerprint.DisplayName;
				// A blank or missing display name is replaced by "." so callers always get a
				// non-empty name.
				if (displayName == null || displayName.Trim().Length == 0)
					fingerprint.DisplayName = ".";
				return fingerprint;
			}

			/// <summary>
			/// Writes the GUID through a parameter and returns true only when exactly one row
			/// changed, so a database with no row 1 gives false; errors give false without any
			/// report.
			/// </summary>
			public bool SetFingerprintGuid(string guid)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("guid", guid);

				string queryString = 
					"UPDATE Fingerprint SET [GUID] = @guid WHERE [ID] = 1;";
				int recordsAffected = 0;

				try
				{
					OleDbCommand cmd = new OleDbCommand(queryString, db.Connection);
					cmd.Parameters.Add(new OleDbParameter("guid", guid));
					recordsAffected = cmd.ExecuteNonQuery();
				}
				catch(Exception )
				{
					recordsAffected = 0;
				}				
				return (recordsAffected == 1);
			}

			/// <summary>
			/// Writes the record data of the given fingerprint back to the fingerprint table.
			/// </summary>
			/// <param name="fingerprint">The fingerprint whose data is written.</param>
			/// <returns>True if all fields were updated.</returns>
			public bool UpdateFingerprintInfo(DtlDbFingerprint fingerprint)
			{
				UtilityClass.GuardAgainstNullArguments("fingerprint", fingerprint);
				return db.UpdateRecord("fingerprint", fingerprint.RecordData);
			}


		#endregion
	}
}
