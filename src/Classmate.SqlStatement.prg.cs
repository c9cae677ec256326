using System;
using XSharp;
using RT = XSharp.RT.Functions;
using Win32 = VOWin32APILibrary.Functions;
using CmFunctions = Classmate_Function.Functions;
#pragma warning disable 1591

namespace Classmate
{
	/// <summary>
	/// A statement on a cSQLConnection, through which SQL statements and catalog functions run.
	/// </summary>
	public class cSQLStatement
	{
		protected unsafe void* hStmt;
		protected cSQLConnection oConnection;

		public unsafe cSQLStatement(cSQLConnection oConnection)
		{
			void* hObject = null;

			// The connection is held so that it is not finalized, and closed, while the statement is in use.
			// The handle stays null when the connection cannot allocate one.
			this.oConnection = oConnection;
			if (Classmate_Sql.Functions.SQLSuccess(Win32.SQLAllocStmt(oConnection.HConnection, &hObject)))
			{
				this.hStmt = hObject;
			}
		}

		public virtual unsafe void* HStatement
		{
			get { return this.hStmt; }
		}

		public virtual unsafe short SetStatementOption(ushort nOption, uint nValue)
		{
			return Win32.SQLSetStmtOption(this.hStmt, nOption, nValue);
		}
	}

	/// <summary>
	/// The rows that a query on a cSQLStatement returns, read one at a time with every column bound as text.
	/// </summary>
	public class cSQLResultSet
	{
		private const ushort SQL_UNBIND		= 2;
		private const short SQL_C_CHAR		= 1;
		private const int SQL_NULL_DATA		= -1;
		private const int IND_SIZE			= 8;	// the SQLLEN length indicator ahead of each column's text

		protected cSQLStatement oStatement;
		protected bool lEOF;
		protected string[] aFieldNames	= new string[0];
		protected string[] aValues		= new string[0];
		protected IntPtr[] aBuffers		= new IntPtr[0];

		public virtual bool EOF
		{
			get { return this.lEOF; }
		}

		public virtual cSQLStatement Statement
		{
			get { return this.oStatement; }
			set { this.oStatement = value; }
		}

		public virtual unsafe bool _BindColumns()
		{
			short nCols, nNameLen, nType, nDecimals, nNullable;
			nuint nSize;
			nint nMax;
			byte* pszName = stackalloc byte[256];
			void* hStmt = this.oStatement.HStatement;

			// The buffers of an earlier query are freed, so the driver must drop its bindings to them first.
			Win32.SQLFreeStmt(hStmt, SQL_UNBIND);
			Array.ForEach(this.aBuffers, RT.MemFree);
			this.aBuffers = new IntPtr[0];

			if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLNumResultCols(hStmt, &nCols)))
			{
				return false;
			}
			this.aFieldNames	= new string[nCols];
			this.aValues		= new string[nCols];
			this.aBuffers		= new IntPtr[nCols];

			for (ushort nCol = 1; nCol <= nCols; nCol++)
			{
				if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLDescribeCol(hStmt, nCol, new __Psz((IntPtr)pszName), 256, &nNameLen,
												&nType, &nSize, &nDecimals, &nNullable)))
				{
					return false;
				}
				this.aFieldNames[nCol - 1] = RT.Psz2String(new __Psz((IntPtr)pszName));

				// The text gets room for a sign and a decimal point beyond the described size, and the terminator.
				nMax = (nint)nSize + 3;
				if ((this.aBuffers[nCol - 1] = RT.MemAlloc((uint)(IND_SIZE + nMax))) == IntPtr.Zero)
				{
					CmFunctions.ThrowOutOfMemoryError("GUI");
				}
				if (!Classmate_Sql.Functions.SQLSuccess(Win32.SQLBindCol(hStmt, nCol, SQL_C_CHAR, (void*)(this.aBuffers[nCol - 1] + IND_SIZE),
												nMax, (nint*)this.aBuffers[nCol - 1])))
				{
					return false;
				}
			}
			return true;
		}

		public virtual unsafe void _FetchData()
		{
			// A column whose indicator says SQL NULL reads as null.
			for (int nCol = 0; nCol < this.aBuffers.Length; nCol++)
			{
				this.aValues[nCol] = *(nint*)this.aBuffers[nCol] == SQL_NULL_DATA ? null
									: RT.Psz2String(new __Psz(this.aBuffers[nCol] + IND_SIZE));
			}
		}

		public virtual void _GotoGhostRecord()
		{
			this.lEOF		= true;
			this.aValues	= new string[this.aFieldNames.Length];
		}

		public virtual string FieldGet(string cFieldName)
		{
			int nCol = Array.FindIndex(this.aFieldNames, cName => string.Equals(cName, cFieldName, StringComparison.OrdinalIgnoreCase));
			return nCol < 0 ? null : this.aValues[nCol];
		}

		public virtual unsafe bool Skip()
		{
			uint dwRowCount;
			ushort wRowStatus;

			// A failed fetch, SQL_NO_DATA past the last row among them, leaves the result set at EOF.
			if (Classmate_Sql.Functions.SQLSuccess(Win32.SQLExtendedFetch(this.oStatement.HStatement, SqlDefines.SQL_FETCH_NEXT, 0, &dwRowCount, &wRowStatus)))
			{
				this._FetchData();
				return true;
			}
			this._GotoGhostRecord();
			return false;
		}
	}
}
