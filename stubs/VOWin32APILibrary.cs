// Stand-in for VOWin32APILibrary, which no registry here serves: the functions that the library calls. The
// ODBC ones are handed on to unixODBC's libodbc.so.2, declared with its widths (SQLLEN and SQLULEN 64-bit,
// SQLError's native error 32-bit) and converted to the callers' types where those differ.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using XSharp;
using RT = XSharp.RT.Functions;

namespace VOWin32APILibrary
{
	public static unsafe class Functions
	{
		private const string ODBC = "libodbc.so.2";
		private const uint MAX_PATH = 260;

		[DllImport(ODBC)] public static extern short SQLAllocEnv(void* phEnv);
		[DllImport(ODBC)] public static extern short SQLAllocConnect(void* hEnv, void* phDbc);
		[DllImport(ODBC)] public static extern short SQLAllocStmt(void* hDbc, void* phStmt);
		[DllImport(ODBC)] public static extern short SQLConnect(void* hDbc, __Psz pszDSN, short nDSN, __Psz pszUID, short nUID, __Psz pszPWD, short nPWD);
		[DllImport(ODBC)] public static extern short SQLDriverConnect(void* hDbc, void* hWnd, __Psz pszConnStrIn, short nConnStrIn,
			__Psz pszConnStrOut, short nConnStrOutMax, short* pnConnStrOut, ushort nDriverCompletion);
		[DllImport(ODBC)] public static extern short SQLDisconnect(void* hDbc);
		[DllImport(ODBC)] public static extern short SQLFreeConnect(void* hDbc);
		[DllImport(ODBC)] public static extern short SQLFreeEnv(void* hEnv);
		[DllImport(ODBC)] public static extern short SQLFreeStmt(void* hStmt, ushort nOption);
		[DllImport(ODBC)] public static extern short SQLTransact(void* hEnv, void* hDbc, ushort nType);
		[DllImport(ODBC)] public static extern short SQLGetConnectOption(void* hDbc, ushort nOption, void* pValue);
		[DllImport(ODBC)] public static extern short SQLSetConnectOption(void* hDbc, ushort nOption, void* pValue);
		[DllImport(ODBC)] public static extern short SQLSetStmtOption(void* hStmt, ushort nOption, nuint nValue);
		[DllImport(ODBC)] public static extern short SQLGetInfo(void* hDbc, ushort nInfo, void* pValue, short nValueMax, short* pnValue);
		[DllImport(ODBC)] public static extern short SQLGetFunctions(void* hDbc, ushort nFunction, ushort* pnSupported);
		[DllImport(ODBC)] public static extern short SQLExecDirect(void* hStmt, __Psz pszSql, int nSql);
		[DllImport(ODBC)] public static extern short SQLPrepare(void* hStmt, __Psz pszSql, int nSql);
		[DllImport(ODBC)] public static extern short SQLTables(void* hStmt, __Psz pszCatalog, short nCatalog, __Psz pszSchema, short nSchema,
			__Psz pszTable, short nTable, __Psz pszType, short nType);
		[DllImport(ODBC)] public static extern short SQLColumns(void* hStmt, __Psz pszCatalog, short nCatalog, __Psz pszSchema, short nSchema,
			__Psz pszTable, short nTable, __Psz pszColumn, short nColumn);
		[DllImport(ODBC)] public static extern short SQLNumResultCols(void* hStmt, short* pnCols);
		[DllImport(ODBC)] public static extern short SQLDescribeCol(void* hStmt, ushort nCol, __Psz pszName, short nNameMax, short* pnName,
			short* pnType, nuint* pnSize, short* pnDecimals, short* pnNullable);
		[DllImport(ODBC)] public static extern short SQLBindCol(void* hStmt, ushort nCol, short nType, void* pValue, nint nValueMax, nint* pnValue);

		[DllImport(ODBC, EntryPoint = "SQLError")]
		private static extern short _SQLError(void* hEnv, void* hDbc, void* hStmt, __Psz pszState, int* pnNative, __Psz pszMsg, short nMsgMax, short* pnMsg);

		[DllImport(ODBC, EntryPoint = "SQLExtendedFetch")]
		private static extern short _SQLExtendedFetch(void* hStmt, ushort nFetchType, nint nRow, nuint* pnRows, ushort* pnRowStatus);

		public static short SQLError(void* hEnv, void* hDbc, void* hStmt, __Psz pszState, short* pnNative, __Psz pszMsg, short nMsgMax, short* pnMsg)
		{
			int nNative = 0;
			short nRc = _SQLError(hEnv, hDbc, hStmt, pszState, &nNative, pszMsg, nMsgMax, pnMsg);
			*pnNative = (short)nNative;
			return nRc;
		}

		public static short SQLExtendedFetch(void* hStmt, ushort nFetchType, int nRow, uint* pnRows, ushort* pnRowStatus)
		{
			nuint nRows = 0;
			short nRc = _SQLExtendedFetch(hStmt, nFetchType, nRow, &nRows, pnRowStatus);
			*pnRows = (uint)nRows;
			return nRc;
		}

		// There is no window system here.
		public static void* GetActiveWindow() => null;

		/// <summary>
		/// A missing file gives false here as in Windows DeleteFile, but where an existing file
		/// cannot be removed, File.Delete throws its .NET exception, while Windows DeleteFile
		/// returns false.
		/// </summary>
		public static bool DeleteFile(__Psz pszFile)
		{
			string cFile = RT.Psz2String(pszFile);
			if (!File.Exists(cFile))
			{
				return false;
			}
			File.Delete(cFile);
			return true;
		}

		// As on Windows: the length copied, without the terminator, or the size needed when it does not fit.
		public static uint GetTempPath(uint nBufferLength, __Psz pszBuffer) => _CopyPsz(Path.GetTempPath(), nBufferLength, pszBuffer);

		// The path, up to three characters of the prefix, the unique number in hex and ".TMP". With nUnique 0
		// a free number is picked and the file created, so the name is reserved; 0 on failure.
		public static uint GetTempFileName(__Psz pszPath, __Psz pszPrefix, uint nUnique, __Psz pszTempFileName)
		{
			string cPrefix = RT.Psz2String(pszPrefix);
			cPrefix = Path.Combine(RT.Psz2String(pszPath), cPrefix.Substring(0, Math.Min(3, cPrefix.Length)));
			for (int nTry = 0; nTry < 100; nTry++)
			{
				uint nNumber = nUnique != 0 ? nUnique : (uint)Random.Shared.Next(1, 0x10000);
				string cName = cPrefix + nNumber.ToString("X") + ".TMP";
				try
				{
					if (nUnique == 0)
					{
						new FileStream(cName, FileMode.CreateNew).Dispose();
					}
					return _CopyPsz(cName, MAX_PATH, pszTempFileName) < MAX_PATH ? nNumber : 0;
				}
				catch (IOException)
				{
				}
			}
			return 0;
		}

		private static uint _CopyPsz(string cString, uint nBufferLength, __Psz pszBuffer)
		{
			byte[] aBytes = Encoding.UTF8.GetBytes(cString + "\0");
			if (aBytes.Length > nBufferLength)
			{
				return (uint)aBytes.Length;
			}
			Marshal.Copy(aBytes, 0, pszBuffer.pAddress, aBytes.Length);
			return (uint)aBytes.Length - 1;
		}
	}
}
