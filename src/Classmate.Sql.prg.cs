/*
 * Wraps the ODBC API for a date-formatting helper, for error capture, for running statements, and
 * for listing tables and columns. The text of each statement goes through the RP3SQLCALLBACK hook
 * before it is copied to native memory and passed to the driver. cSQLConnection owns an
 * environment handle and a connection handle. These are allocated lazily by _AllocEnv and released
 * by Close. Transactions switch autocommit through SetConnectOption. The catalog classes
 * cSQLListColumns and cSQLListTables follow the same order of steps: they close the statement's
 * cursor, set the rowset options, run the catalog call, bind the columns and fetch the first row.
 */
using System;
using System.Collections.Generic;
using XSharp;
using RT = XSharp.RT.Functions;
using Core = XSharp.Core.Functions;
using Win32 = VOWin32APILibrary.Functions;
using CmFunctions = Classmate_Function.Functions;
#pragma warning disable 1591

namespace Classmate_Sql
{
	public static class Functions
	{
		/// <summary>
		/// Both success codes count as success in SQLSuccess, so a call that returns warnings is
		/// still treated as having worked.
		/// </summary>
		private const short SQL_SUCCESS				= 0;
		private const short SQL_SUCCESS_WITH_INFO	= 1;
		private const int SQL_CALLBACK_CODE			= 5;

		/// <summary>
		/// Returns the date as a four-digit year, a two-digit month and a two-digit day, joined by
		/// hyphens. The process-wide date format is changed only for the length of the DToC call.
		/// </summary>
		public static string DToCSQL(__Date dDate)
		{
			string cDateFormat;
			string cDate;

			cDateFormat = Core.GetDateFormat();
			Core.SetDateFormat("YYYY-MM-DD");
			cDate = RT.DToC(dDate);
			// Restores the caller's format, so other code that formats dates is not left with the
			// SQL form.
			Core.SetDateFormat(cDateFormat);
			return cDate;
		}

		/// <summary>
		/// Reads one diagnostic record from whichever handles are given. A caller passes null for
		/// handles that do not apply, as the Error property does for the statement handle.
		/// </summary>
		public static unsafe XSharp.Error GetSQLError(void* hEnv, void* hDbc, void* hStmt)
		{
			Classmate.CmError oError = new Classmate.CmError();

			oError.SubSystem = "SQL";

			void* pGenCode;	// 5 plus null character
			if ((pGenCode = (void*)RT.MemAlloc(6)) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			void* pMsg;		// 512 plus null character
			if ((pMsg = (void*)RT.MemAlloc(513)) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			short nNativeError;
			short nMsgLen;

			// Only one error record is read per call. nNativeError receives the driver's native
			// error code, which becomes Gencode. The message size passed is 511, one less than the
			// buffer.
			Win32.SQLError(hEnv, hDbc, hStmt, new __Psz((IntPtr)pGenCode), &nNativeError,
							new __Psz((IntPtr)pMsg), 511, &nMsgLen);

			// The 5-character state code from SQLError goes to SubCodeText. The driver's native
			// number goes to Gencode.
			oError.Gencode			= (uint)nNativeError;
			oError.SubCodeText		= RT.Psz2String(new __Psz((IntPtr)pGenCode));
			oError.Description		= RT.Psz2String(new __Psz((IntPtr)pMsg));

			RT.MemFree((IntPtr)pGenCode);
			RT.MemFree((IntPtr)pMsg);

			return oError;
		}

		/// <summary>
		/// Takes the ODBC return code straight from the API call, so it can wrap any SQL* function.
		/// </summary>
		public static bool SQLSuccess(short nCode)
		{
			return nCode == SQL_SUCCESS || nCode == SQL_SUCCESS_WITH_INFO;
		}

		public static unsafe short MySqlExecDirect(string cSQL, void* hStmt)
		{
			void* pszSql;
			short nRc;

			__Usual uRes;
			// The hook is called by name with the callback code and the statement text. A
			// non-empty string result replaces the statement that is executed. Any other result
			// leaves cSQL unchanged.
			uRes = RT._CallClipFunc("RP3SQLCALLBACK", new __Array(new __Usual[] { SQL_CALLBACK_CODE, cSQL }));
			if (RT.IsString(uRes) && Core.SLen((string)uRes) != 0)
			{
				cSQL = (string)uRes;
			}

			if ((pszSql = (void*)RT.StringAlloc(cSQL)) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			// The length passed is the character count of the final statement, taken after any
			// replacement by the hook, so it matches the buffer just allocated.
			nRc = Win32.SQLExecDirect(hStmt, new __Psz((IntPtr)pszSql), (int)Core.SLen(cSQL));

			RT.MemFree((IntPtr)pszSql);
			return nRc;
		}

		/// <summary>
		/// Runs the same hook as MySqlExecDirect, but prepares the statement for later execution
		/// instead of running it now.
		/// </summary>
		public static unsafe short MySqlPrepare(string cSQL, void* hStmt)
		{
			void* pszSql;
			short nRc;

			__Usual uRes;
			uRes = RT._CallClipFunc("RP3SQLCALLBACK", new __Array(new __Usual[] { SQL_CALLBACK_CODE, cSQL }));
			if (RT.IsString(uRes) && Core.SLen((string)uRes) != 0)
			{
				cSQL = (string)uRes;
			}

			pszSql = (void*)RT.StringAlloc(cSQL);
			nRc = Win32.SQLPrepare(hStmt, new __Psz((IntPtr)pszSql), (int)Core.SLen(cSQL));

			RT.MemFree((IntPtr)pszSql);
			return nRc;
		}

		/// <summary>
		/// Converts the path to a native string for DeleteFile and frees it afterwards. The result
		/// of the delete is not returned.
		/// </summary>
		public static unsafe void _DeleteFile(string cFile)
		{
			void* psz;

			psz = (void*)RT.StringAlloc(cFile);
			Win32.DeleteFile(new __Psz((IntPtr)psz));
			RT.MemFree((IntPtr)psz);
		}
	}

	/// <summary>
	/// Builds a unique temporary file name in the Windows temp directory.
	/// </summary>
	internal static class TempFiles
	{
		private const int MAX_PATH = 260;

		internal static unsafe string _GetTempFileName()
		{
			// Holds the native copies made by String2Psz so the finally block can release them,
			// whichever return path is taken.
			List<IntPtr> rgbList = new List<IntPtr>();
			try
			{
				byte[] buffer = new byte[MAX_PATH];
				// The two buffers are pinned so their addresses stay valid while the Win32 calls
				// write into them.
				fixed (byte* lpPathBuffer = &buffer[0])
				{
					byte[] nameBuffer = new byte[MAX_PATH];
					fixed (byte* lpName = &nameBuffer[0])
					{
						if (Win32.GetTempPath(MAX_PATH, new __Psz((IntPtr)lpPathBuffer)) == 0)
						{
							return "";
						}
						// With a unique value of 0, GetTempFileName generates the name and creates
						// an empty file with the "sql_" prefix. A zero return means failure, and
						// the method then yields an empty string.
						if (Win32.GetTempFileName(new __Psz((IntPtr)lpPathBuffer), new __Psz(XSharp.Internal.CompilerServices.String2Psz("sql_", rgbList)), 0, new __Psz((IntPtr)lpName)) == 0)
						{
							return "";
						}
						return RT.Psz2String(new __Psz((IntPtr)lpName));
					}
				}
			}
			finally
			{
				XSharp.Internal.CompilerServices.String2PszRelease(rgbList);
			}
		}
	}
}

namespace Classmate
{
	/// <summary>
	/// Holds ODBC option and return codes shared by the catalog result-set classes below.
	/// </summary>
	internal static class SqlDefines
	{
		public const ushort SQL_CLOSE				= 0;	// Used in SQLFreeStmt
		public const ushort SQL_BIND_TYPE			= 5;
		public const uint SQL_BIND_BY_COLUMN		= 0;
		public const ushort SQL_ROWSET_SIZE			= 9;
		public const uint SQL_ROWSET_SIZE_ONE		= 1;
		public const ushort SQL_FETCH_NEXT			= 1;
		/// <summary>
		/// SQL_NO_DATA is the fetch result for an empty result set. The Execute methods treat it as
		/// success, not as an error.
		/// </summary>
		public const short SQL_NO_DATA				= 100;
	}

	/// <summary>
	/// Creates a connection from a local program to an SQL server.
	/// 
	/// An SQL connection is necessary to send SQL statements or to issue remote calls to the server.
	/// 
	/// A cSQLConnection object represents a connection. Once a cSQLConnection object is created, it
	/// can be connected to or disconnected from the server.
	/// 
	/// cSQLConnection objects are used by cSQLStatements to issue SQL statements.
	/// </summary>
	public class cSQLConnection
	{
		private const ushort SQL_AUTO_COMMIT				= 102;
		private const uint SQL_AUTOCOMMIT_OFF				= 0;
		private const uint SQL_AUTOCOMMIT_ON				= 1;
		private const ushort SQL_COMMIT						= 0;
		private const ushort SQL_ROLLBACK					= 1;
		private const ushort SQL_IDENTIFIER_QUOTE_CHAR		= 29;
		private const ushort SQL_QUALIFIER_NAME_SEPARATOR	= 41;
		private const ushort SQL_QE_LICENSE_FILE			= 1041;
		private const ushort SQL_QE_CONFIG_DATA				= 1042;
		private const uint SQL_MAX_DSN_LENGTH				= 512;

		/// <summary>
		/// Both handles stay null until _AllocEnv succeeds and are set back to null by Close.
		/// Several methods test them against null to decide whether a handle exists.
		/// </summary>
		protected unsafe void* hEnv;
		protected unsafe void* hDbc;

		protected string cDataSource;
		protected string cUserID;
		protected string cPassword;
		protected string cConnectString;
		/// <summary>
		/// Set only after a successful Connect or DriverConnect. It guards against connecting twice
		/// and decides whether Close calls SQLDisconnect.
		/// </summary>
		protected bool lConnected;

		public unsafe cSQLConnection()
		{
			this.cDataSource	= "";
			this.cUserID		= "";
			this.cPassword		= "";
			this.cConnectString	= "";
			this.hEnv			= null;
			this.hDbc			= null;
			this.lConnected		= false;
		}

		/// <summary>
		/// If a connection handle still exists, pending work is rolled back before the handles are
		/// released.
		/// </summary>
		unsafe ~cSQLConnection()
		{
			if (this.hDbc != null)
			{
				this.Rollback();
			}
			this.Close();
		}

		/// <summary>
		/// Allocation is idempotent: a handle that already exists is kept. The environment is
		/// allocated first because SQLAllocConnect needs hEnv. If the connection allocation fails,
		/// hEnv stays allocated and a later call reuses it.
		/// </summary>
		public virtual unsafe bool _AllocEnv()
		{
			void* hObject;

			// Allocate the environment
			if (this.hEnv == null)
			{
				hObject = null;
				if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLAllocEnv(&hObject)))
				{
					return false;
				}
				this.hEnv = hObject;
			}

			// Allocate the connection
			if (this.hDbc == null)
			{
				hObject = null;
				if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLAllocConnect(this.hEnv, &hObject)))
				{
					return false;
				}
				this.hDbc = hObject;
			}
			return true;
		}

		/// <summary>
		/// Passes two fixed strings to the driver as connection options. Each native copy is freed
		/// straight after its SetConnectOption call.
		/// </summary>
		public virtual unsafe void _CheckQE()
		{
			void* pszKeyName;

			if ((pszKeyName = (void*)RT.StringAlloc("QECA.LIC")) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			this.SetConnectOption(SQL_QE_LICENSE_FILE, pszKeyName);
			RT.MemFree((IntPtr)pszKeyName);

			if ((pszKeyName = (void*)RT.StringAlloc("<QE_CONFIG_DATA>")) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			this.SetConnectOption(SQL_QE_CONFIG_DATA, pszKeyName);
			RT.MemFree((IntPtr)pszKeyName);
		}

		/// <summary>
		/// Turning autocommit off starts manual transaction mode. Changes then wait for Commit or
		/// Rollback, and EndTransaction turns autocommit back on.
		/// </summary>
		public virtual unsafe bool BeginTransaction()
		{
			return Classmate_Sql.Functions.SQLSuccess(this.SetConnectOption(SQL_AUTO_COMMIT, (void*)SQL_AUTOCOMMIT_OFF));
		}

		/// <summary>
		/// If SQLDisconnect fails, false is returned with both handles and lConnected unchanged, so
		/// a later call can try again. On success the connection is freed before the environment it
		/// came from.
		/// </summary>
		public virtual unsafe bool Close()
		{
			if (this.lConnected)
			{
				if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLDisconnect(this.hDbc)))
				{
					return false;
				}
			}

			if (this.hDbc != null)
			{
				Win32.SQLFreeConnect(this.hDbc);
			}
			if (this.hEnv != null)
			{
				Win32.SQLFreeEnv(this.hEnv);
			}

			this.hDbc		= null;
			this.hEnv		= null;
			this.lConnected	= false;
			return true;
		}

		/// <summary>
		/// The environment argument is null, so SQLTransact acts only on this object's connection
		/// handle.
		/// </summary>
		public virtual unsafe bool Commit()
		{
			return Classmate_Sql.Functions.SQLSuccess(Win32.SQLTransact(null, this.hDbc, SQL_COMMIT));
		}

		public virtual bool Connected
		{
			get { return this.lConnected; }
		}

		/// <summary>
		/// Returns true at once if already connected. On a failed connect the stored data source,
		/// user and password are left unchanged.
		/// </summary>
		public virtual unsafe bool Connect(string cDataSource, string cUserID, string cPassword)
		{
			short nRc;
			void* pszSource, pszUserID, pszPassword;

			if (this.lConnected)
			{
				return true;
			}

			if (!this._AllocEnv())
			{
				return false;
			}

			pszSource		= (void*)RT.StringAlloc(cDataSource);
			pszUserID		= (void*)RT.StringAlloc(cUserID);
			pszPassword		= (void*)RT.StringAlloc(cPassword);
			nRc				= Win32.SQLConnect(this.hDbc, new __Psz((IntPtr)pszSource), (short)Core.SLen(cDataSource),
										new __Psz((IntPtr)pszUserID), (short)Core.SLen(cUserID), new __Psz((IntPtr)pszPassword), (short)Core.SLen(cPassword));
			RT.MemFree((IntPtr)pszSource);
			RT.MemFree((IntPtr)pszUserID);
			RT.MemFree((IntPtr)pszPassword);

			if (!Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				return false;
			}

			this.cDataSource	= cDataSource;
			this.cUserID		= cUserID;
			this.cPassword		= cPassword;
			this.lConnected		= true;
			// Builds the connection string from the stored values, adding UID and PWD only when
			// they are non-empty. For example, user "admin" with no password gives
			// "DSN=Sales;UID=admin".
			this.cConnectString	= "DSN=" + this.cDataSource;
			if (Core.SLen(cUserID) != 0)
			{
				this.cConnectString += ";UID=" + this.cUserID;
			}
			if (Core.SLen(cPassword) != 0)
			{
				this.cConnectString += ";PWD=" + this.cPassword;
			}

			this._CheckQE();
			return true;
		}

		public virtual string ConnectString
		{
			get { return this.cConnectString; }
		}

		public virtual string DataSource
		{
			get { return this.cDataSource; }
		}

		/// <summary>
		/// nFlags goes straight to SQLDriverConnect as its completion mode. The completed
		/// connection string the driver returns is then parsed back into the data source, user and
		/// password fields.
		/// </summary>
		public virtual unsafe bool DriverConnect(void* hWnd, string cConnStr, int nFlags)
		{
			short nRc;
			void* pszConnStr, pszConnStrOut;
			int nPos, nPos2;
			short nLen;

			if (this.lConnected)
			{
				return true;
			}

			if (!this._AllocEnv())
			{
				return false;
			}

			if (hWnd == null)					// make certain not a null_ptr; otherwise; if SQL_DRIVER_PROMPT
			{
				hWnd = Win32.GetActiveWindow();	// the DSN dialog will not have the proper parent or modality
												// and will end up hidden behind the Vulcan.NET application window
			}

			// One extra byte is allocated beyond the size passed to the driver, which leaves room
			// for the terminating null.
			if ((pszConnStrOut = (void*)RT.MemAlloc(SQL_MAX_DSN_LENGTH + 1)) == null)
			{
				CmFunctions.ThrowOutOfMemoryError("GUI");
			}

			pszConnStr		= (void*)RT.StringAlloc(cConnStr);
			nRc				= Win32.SQLDriverConnect(this.hDbc, hWnd, new __Psz((IntPtr)pszConnStr), (short)Core.SLen(cConnStr),
												new __Psz((IntPtr)pszConnStrOut), (short)SQL_MAX_DSN_LENGTH, &nLen, (ushort)nFlags);
			if (Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				this.lConnected		= true;
				this.cConnectString	= RT.Psz2String(new __Psz((IntPtr)pszConnStrOut));
				// Each key's value runs from 4 characters after the key to the next ";". For
				// "DSN=Sales;UID=admin", nPos is 1 and nPos2 is 10, so SubStr(s, 5, 10 - 1 - 4)
				// gives "Sales". When no ";" follows, the length comes from the driver's output
				// length instead. For "DSN=Sales" (nLen 9) that is 9 - 1 - 3 = 5, which again
				// gives "Sales".
				nPos = (int)Core.At2("DSN=", this.cConnectString);
				nPos2 = (int)Core.At3(";", this.cConnectString, (uint)nPos);
				if (nPos != 0)
				{
					if (nPos2 != 0)
					{
						this.cDataSource = RT.SubStr(this.cConnectString, nPos + 4, nPos2 - nPos - 4);
					}
					else
					{
						this.cDataSource = RT.SubStr(this.cConnectString, nPos + 4, nLen - nPos - 3);
					}
				}
				nPos = (int)Core.At2("UID=", this.cConnectString);
				nPos2 = (int)Core.At3(";", this.cConnectString, (uint)nPos);
				if (nPos != 0)
				{
					if (nPos2 != 0)
					{
						this.cUserID = RT.SubStr(this.cConnectString, nPos + 4, nPos2 - nPos - 4);
					}
					else
					{
						this.cUserID = RT.SubStr(this.cConnectString, nPos + 4, nLen - nPos - 3);
					}
				}
				nPos = (int)Core.At2("PWD=", this.cConnectString);
				nPos2 = (int)Core.At3(";", this.cConnectString, (uint)nPos);
				if (nPos != 0)
				{
					if (nPos2 != 0)
					{
						this.cPassword = RT.SubStr(this.cConnectString, nPos + 4, nPos2 - nPos - 4);
					}
					else
					{
						this.cPassword = RT.SubStr(this.cConnectString, nPos + 4, nLen - nPos - 3);
					}
				}
				this._CheckQE();
			}

			// Both buffers are freed whether or not the connect succeeded.
			RT.MemFree((IntPtr)pszConnStrOut);
			RT.MemFree((IntPtr)pszConnStr);
			return Classmate_Sql.Functions.SQLSuccess(nRc);
		}

		public virtual unsafe bool EndTransaction()
		{
			return Classmate_Sql.Functions.SQLSuccess(this.SetConnectOption(SQL_AUTO_COMMIT, (void*)SQL_AUTOCOMMIT_ON));
		}

		/// <summary>
		/// Passes null as the statement handle, so it reports errors at connection or environment
		/// level.
		/// </summary>
		public virtual unsafe XSharp.Error Error
		{
			get { return Classmate_Sql.Functions.GetSQLError(this.hEnv, this.hDbc, null); }
		}

		public virtual unsafe short GetConnectOption(ushort nOption, void* pData)
		{
			return Win32.SQLGetConnectOption(this.hDbc, nOption, pData);
		}

		public virtual unsafe short GetInfo(ushort nInfo, void* pData, short nBufferSize, short* pBytesUsed)
		{
			return Win32.SQLGetInfo(this.hDbc, nInfo, pData, nBufferSize, pBytesUsed);
		}

		public virtual unsafe void* HConnection
		{
			get { return this.hDbc; }
		}

		public virtual unsafe void* HEnvironment
		{
			get { return this.hEnv; }
		}

		/// <summary>
		/// Asks the driver through a 10-byte buffer. An empty string means the driver call failed.
		/// </summary>
		public virtual unsafe string IdentifierQuoteChar
		{
			get
			{
				short nLen;
				void* pszBuf;
				string cQuoteChar;

				cQuoteChar	= "";
				if ((pszBuf = (void*)RT.MemAlloc(10)) == null)
				{
					CmFunctions.ThrowOutOfMemoryError("GUI");
				}

				if (Classmate_Sql.Functions.SQLSuccess(this.GetInfo(SQL_IDENTIFIER_QUOTE_CHAR, pszBuf, 10, &nLen)))
				{
					cQuoteChar = RT.Psz2String(new __Psz((IntPtr)pszBuf));
				}
				else
				{
					cQuoteChar = "";
				}
				RT.MemFree((IntPtr)pszBuf);
				return cQuoteChar;
			}
		}

		/// <summary>
		/// SQLGetFunctions sets the flag to a non-zero value when the driver supports the given
		/// function ID. A failed call also gives false.
		/// </summary>
		public virtual unsafe bool IsFunction(ushort nFunction)
		{
			ushort wSupported;
			if (Classmate_Sql.Functions.SQLSuccess(Win32.SQLGetFunctions(this.hDbc, nFunction, &wSupported)))
			{
				return wSupported > 0;
			}
			return false;
		}

		public virtual string Password
		{
			get { return this.cPassword; }
		}

		/// <summary>
		/// Works like IdentifierQuoteChar, but asks for the separator between a qualifier and a
		/// name.
		/// </summary>
		public virtual unsafe string QualifierSeparator
		{
			get
			{
				short nLen;
				void* pszBuf;
				string cSeparator;

				cSeparator	= "";
				if ((pszBuf = (void*)RT.MemAlloc(10)) == null)
				{
					CmFunctions.ThrowOutOfMemoryError("GUI");
				}

				if (Classmate_Sql.Functions.SQLSuccess(this.GetInfo(SQL_QUALIFIER_NAME_SEPARATOR, pszBuf, 10, &nLen)))
				{
					cSeparator = RT.Psz2String(new __Psz((IntPtr)pszBuf));
				}
				else
				{
					cSeparator = "";
				}
				RT.MemFree((IntPtr)pszBuf);
				return cSeparator;
			}
		}

		public virtual unsafe bool Rollback()
		{
			return Classmate_Sql.Functions.SQLSuccess(Win32.SQLTransact(null, this.hDbc, SQL_ROLLBACK));
		}

		public virtual unsafe short SetConnectOption(ushort nOption, void* pValue)
		{
			return Win32.SQLSetConnectOption(this.hDbc, nOption, pValue);
		}

		public virtual string UserID
		{
			get { return this.cUserID; }
		}
	}

	public class cSQLListColumns : cSQLResultSet
	{
		/// <summary>
		/// Any argument that is not a string is passed as a null pointer with length 0, so only
		/// string arguments restrict the column list. Returns false if the catalog call or column
		/// binding fails. An empty result returns true after moving to the ghost record.
		/// </summary>
		public virtual unsafe bool Execute(__Usual cQualifier, __Usual cOwner, __Usual cTableName, __Usual cColName)
		{
			// Closes any cursor still open on the statement, because the catalog call cannot run
			// while a result set is pending.
			Win32.SQLFreeStmt(this.oStatement.HStatement, SqlDefines.SQL_CLOSE);		// Close
			// Sets one row per fetch with column-wise binding before the call, so that
			// _BindColumns and SQLExtendedFetch work one row at a time.
			this.oStatement.SetStatementOption(SqlDefines.SQL_ROWSET_SIZE, SqlDefines.SQL_ROWSET_SIZE_ONE);
			this.oStatement.SetStatementOption(SqlDefines.SQL_BIND_TYPE, SqlDefines.SQL_BIND_BY_COLUMN);

			void* pszQualifier	= null;
			void* pszOwner		= null;
			void* pszTableName	= null;
			void* pszColName	= null;
			uint dwLenQualifier	= 0;
			uint dwLenOwner		= 0;
			uint dwLenTable		= 0;
			uint dwLenColName	= 0;

			if (RT.IsString(cQualifier))
			{
				pszQualifier		= (void*)RT.StringAlloc((string)cQualifier);
				dwLenQualifier		= Core.SLen((string)cQualifier);
			}
			if (RT.IsString(cOwner))
			{
				pszOwner			= (void*)RT.StringAlloc((string)cOwner);
				dwLenOwner			= Core.SLen((string)cOwner);
			}
			if (RT.IsString(cTableName))
			{
				pszTableName		= (void*)RT.StringAlloc((string)cTableName);
				dwLenTable			= Core.SLen((string)cTableName);
			}
			if (RT.IsString(cColName))
			{
				pszColName			= (void*)RT.StringAlloc((string)cColName);
				dwLenColName		= Core.SLen((string)cColName);
			}

			short nRc = Win32.SQLColumns(this.oStatement.HStatement, new __Psz((IntPtr)pszQualifier), (short)dwLenQualifier,
									new __Psz((IntPtr)pszOwner), (short)dwLenOwner,
									new __Psz((IntPtr)pszTableName), (short)dwLenTable,
									new __Psz((IntPtr)pszColName), (short)dwLenColName);

			if (pszQualifier != null)
			{
				RT.MemFree((IntPtr)pszQualifier);
			}

			if (pszOwner != null)
			{
				RT.MemFree((IntPtr)pszOwner);
			}

			if (pszTableName != null)
			{
				RT.MemFree((IntPtr)pszTableName);
			}

			if (pszColName != null)
			{
				RT.MemFree((IntPtr)pszColName);
			}

			if (!Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				return false;
			}

			if (!this._BindColumns())
			{
				return false;
			}

			// lEOF is reset before the first fetch, so a result set that was reused does not keep
			// the end-of-file state from an earlier query.
			this.lEOF = false;
			uint dwRowCount;
			ushort wRowStatus;

			nRc = Win32.SQLExtendedFetch(this.oStatement.HStatement, SqlDefines.SQL_FETCH_NEXT, 0, &dwRowCount, &wRowStatus);
			if (!Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				this._GotoGhostRecord();
				return nRc == SqlDefines.SQL_NO_DATA;
			}
			else
			{
				this._FetchData();
			}
			return true;
		}
	}

	public class cSQLListTables : cSQLResultSet
	{
		/// <summary>
		/// Works the same way as cSQLListColumns.Execute, but calls SQLTables. The fourth argument
		/// filters by table type, and a non-string value leaves the type filter unset.
		/// </summary>
		public virtual unsafe bool Execute(__Usual cQualifier, __Usual cOwner, __Usual cTableName, __Usual cTableType)
		{
			Win32.SQLFreeStmt(this.oStatement.HStatement, SqlDefines.SQL_CLOSE);		// Close
			this.oStatement.SetStatementOption(SqlDefines.SQL_ROWSET_SIZE, SqlDefines.SQL_ROWSET_SIZE_ONE);
			this.oStatement.SetStatementOption(SqlDefines.SQL_BIND_TYPE, SqlDefines.SQL_BIND_BY_COLUMN);

			void* pszQualifier	= null;
			void* pszOwner		= null;
			void* pszTableName	= null;
			void* pszTableType	= null;

			uint dwLenQualifier	= 0;
			uint dwLenOwner		= 0;
			uint dwLenTable		= 0;
			uint dwLenTableType	= 0;

			if (RT.IsString(cQualifier))
			{
				pszQualifier		= (void*)RT.StringAlloc((string)cQualifier);
				dwLenQualifier		= Core.SLen((string)cQualifier);
			}
			if (RT.IsString(cOwner))
			{
				pszOwner			= (void*)RT.StringAlloc((string)cOwner);
				dwLenOwner			= Core.SLen((string)cOwner);
			}
			if (RT.IsString(cTableName))
			{
				pszTableName		= (void*)RT.StringAlloc((string)cTableName);
				dwLenTable			= Core.SLen((string)cTableName);
			}
			if (RT.IsString(cTableType))
			{
				pszTableType		= (void*)RT.StringAlloc((string)cTableType);
				dwLenTableType		= Core.SLen((string)cTableType);
			}

			short nRc = Win32.SQLTables(this.oStatement.HStatement, new __Psz((IntPtr)pszQualifier), (short)dwLenQualifier,
									new __Psz((IntPtr)pszOwner), (short)dwLenOwner,
									new __Psz((IntPtr)pszTableName), (short)dwLenTable,
									new __Psz((IntPtr)pszTableType), (short)dwLenTableType);

			if (pszQualifier != null)
			{
				RT.MemFree((IntPtr)pszQualifier);
			}

			if (pszOwner != null)
			{
				RT.MemFree((IntPtr)pszOwner);
			}

			if (pszTableName != null)
			{
				RT.MemFree((IntPtr)pszTableName);
			}

			if (pszTableType != null)
			{
				RT.MemFree((IntPtr)pszTableType);
			}

			if (!Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				return false;
			}

			if (!this._BindColumns())
			{
				return false;
			}

			this.lEOF = false;
			uint dwRowCount;
			ushort wRowStatus;

			nRc = Win32.SQLExtendedFetch(this.oStatement.HStatement, SqlDefines.SQL_FETCH_NEXT, 0, &dwRowCount, &wRowStatus);
			if (!Classmate_Sql.Functions.SQLSuccess(nRc))
			{
				this._GotoGhostRecord();
				// A driver error gives false, while running out of rows gives true, so an empty
				// table list is not reported as a failure.
				return nRc == SqlDefines.SQL_NO_DATA;
			}
			else
			{
				this._FetchData();
			}
			return true;
		}
	}
}
