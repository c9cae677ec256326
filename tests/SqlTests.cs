// Runs the library against the project's PostgreSQL through the DSN in odbc.ini (see README.md).
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using XSharp;
using Xunit;
using Sql = Classmate_Sql.Functions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Classmate.Tests
{
	// The application's rewrite hook, which MySqlExecDirect and MySqlPrepare call by name.
	public static class Functions
	{
		/// <summary>
		/// Only this exact CREATE TABLE text is replaced, with one that creates cm_hook_b. Every
		/// other text gives NIL, and ExecDirectAndPrepareRunThroughTheHook expects such statements
		/// to run as written.
		/// </summary>
		public static __Usual RP3SQLCALLBACK(__Usual nCode, __Usual cSQL)
		{
			return (string)cSQL == "CREATE TABLE cm_hook_a (n int)" ? "CREATE TABLE cm_hook_b (n int)" : default;
		}
	}

	/// <summary>
	/// Parallel runs are turned off for the assembly because all facts share one database and its
	/// table names.
	/// </summary>
	public unsafe class SqlTests : System.IDisposable
	{
		private const string DSN = "classmate", USER = "classmate", PASSWORD = "classmate";
		private readonly cSQLConnection oConn = new cSQLConnection();

		// The library has no way to run a prepared statement; a caller does it.
		[DllImport("libodbc.so.2")]
		private static extern short SQLExecute(void* hStmt);

		/// <summary>
		/// xUnit builds a new instance for each fact, so each starts with its own open connection,
		/// and Dispose closes it afterwards.
		/// </summary>
		public SqlTests()
		{
			Assert.True(this.oConn.Connect(DSN, USER, PASSWORD));
		}

		public void Dispose()
		{
			this.oConn.Close();
		}

		/// <summary>
		/// Each call runs on a new statement of this instance's connection and fails the test
		/// unless the driver reports success.
		/// </summary>
		private void Exec(string cSQL)
		{
			Assert.True(Sql.SQLSuccess(Sql.MySqlExecDirect(cSQL, new cSQLStatement(this.oConn).HStatement)));
		}

		/// <summary>
		/// The first value is read before any Skip, so the result set must already stand on its
		/// first row, as Execute leaves it.
		/// </summary>
		private static List<string> Rows(cSQLResultSet oResult, string cField)
		{
			List<string> aRows = new List<string>();
			for (; !oResult.EOF; oResult.Skip())
			{
				aRows.Add(oResult.FieldGet(cField));
			}
			return aRows;
		}

		/// <summary>
		/// NIL for catalog, schema and type lists tables of every type. The pattern follows ODBC
		/// search rules, where % matches any run of characters and _ any single one.
		/// </summary>
		private static List<string> Tables(cSQLConnection oConn, string cPattern)
		{
			cSQLListTables oList = new cSQLListTables { Statement = new cSQLStatement(oConn) };
			Assert.True(oList.Execute(default(__Usual), default(__Usual), cPattern, default(__Usual)));
			return Rows(oList, "TABLE_NAME");
		}

		[Fact]
		public void DToCSQLGivesIsoDateAndKeepsTheDateFormat()
		{
			XSharp.Core.Functions.SetDateFormat("DD.MM.YYYY");
			// The result is ISO whatever the global format, which must stay as set; under it DToC
			// would give 03.12.2026.
			Assert.Equal("2026-12-03", Sql.DToCSQL(new __Date(2026, 12, 3)));
			Assert.Equal("DD.MM.YYYY", XSharp.Core.Functions.GetDateFormat());
		}

		[Fact]
		public void ConnectAndClose()
		{
			Assert.True(this.oConn.Connected);
			Assert.Equal((DSN, USER), (this.oConn.DataSource, this.oConn.UserID));
			// The connect string is built from the three arguments, password included.
			Assert.Equal("DSN=classmate;UID=classmate;PWD=classmate", this.oConn.ConnectString);
			Assert.True(this.oConn.Close());
			Assert.False(this.oConn.Connected);

			cSQLConnection oWrong = new cSQLConnection();
			// A wrong password fails with SQLSTATE 08001. The connection's Error carries the state
			// in SubCodeText and the server's message in Description.
			Assert.False(oWrong.Connect(DSN, USER, "wrong"));
			XSharp.Error oError = oWrong.Error;
			Assert.Equal("08001", oError.SubCodeText);
			Assert.Contains("password authentication failed", oError.Description);
		}

		[Fact]
		public void DriverConnectReadsBackTheConnectString()
		{
			cSQLConnection oDriver = new cSQLConnection();
			// A null window with driver completion 0, SQL_DRIVER_NOPROMPT in ODBC, connects
			// without prompting; the three fields are then read back from the connect string.
			Assert.True(oDriver.DriverConnect(null, "DSN=classmate;UID=classmate;PWD=classmate", 0));
			Assert.Equal((DSN, USER, PASSWORD), (oDriver.DataSource, oDriver.UserID, oDriver.Password));
			Assert.True(oDriver.Close());
		}

		[Fact]
		public void TransactionsRollBackAndCommit()
		{
			// A second connection sees only committed work, so it shows that Commit made
			// cm_committed visible outside the transaction.
			cSQLConnection oOther = new cSQLConnection();
			Assert.True(oOther.Connect(DSN, USER, PASSWORD));
			this.Exec("DROP TABLE IF EXISTS cm_rolled_back, cm_committed, cm_autocommitted");

			Assert.True(this.oConn.BeginTransaction());
			this.Exec("CREATE TABLE cm_rolled_back (n int)");
			Assert.True(this.oConn.Rollback());
			Assert.Empty(Tables(this.oConn, "cm_rolled_back"));
			this.Exec("CREATE TABLE cm_committed (n int)");
			Assert.True(this.oConn.Commit());
			Assert.Single(Tables(oOther, "cm_committed"));

			// After EndTransaction each statement commits at once, since oOther sees
			// cm_autocommitted with no Commit.
			Assert.True(this.oConn.EndTransaction());
			this.Exec("CREATE TABLE cm_autocommitted (n int)");
			Assert.Single(Tables(oOther, "cm_autocommitted"));
			oOther.Close();
		}

		[Fact]
		public void DriverInfo()
		{
			Assert.Equal("\"", this.oConn.IdentifierQuoteChar);
			Assert.Equal(".", this.oConn.QualifierSeparator);
			Assert.True(this.oConn.IsFunction(54));		// SQLTables
			Assert.False(this.oConn.IsFunction(55));	// SQLBrowseConnect
		}

		[Fact]
		public void ExecDirectAndPrepareRunThroughTheHook()
		{
			this.Exec("DROP TABLE IF EXISTS cm_hook_a, cm_hook_b, cm_prepared");
			// One statement handle serves every call in this fact, so GetSQLError later reads the
			// failure from it.
			void* hStmt = new cSQLStatement(this.oConn).HStatement;

			Assert.True(Sql.SQLSuccess(Sql.MySqlExecDirect("CREATE TABLE cm_hook_a (n int)", hStmt)));
			// The pattern matches both hook tables, so getting only cm_hook_b shows that the
			// hook's text ran instead of the caller's.
			Assert.Equal(new[] { "cm_hook_b" }, Tables(this.oConn, "cm_hook_%"));
			Assert.True(Sql.SQLSuccess(Sql.MySqlPrepare("CREATE TABLE cm_prepared (n int)", hStmt)));
			// Preparing creates nothing; the statement runs only when SQLExecute is called on the
			// same handle.
			Assert.True(Sql.SQLSuccess(SQLExecute(hStmt)));
			Assert.Single(Tables(this.oConn, "cm_prepared"));

			Assert.False(Sql.SQLSuccess(Sql.MySqlExecDirect("SELEC 1", hStmt)));
			// 42601 is the syntax error state that the server reports for the misspelled SELECT.
			XSharp.Error oError = Sql.GetSQLError(this.oConn.HEnvironment, this.oConn.HConnection, hStmt);
			Assert.Equal("42601", oError.SubCodeText);
			Assert.Contains("syntax error", oError.Description);
		}

		[Fact]
		public void ListTables()
		{
			this.Exec("DROP TABLE IF EXISTS cm_list_a, cm_list_b");
			this.Exec("CREATE TABLE cm_list_a (n int)");
			this.Exec("CREATE TABLE cm_list_b (n int)");
			// ODBC returns SQLTables rows ordered by type, catalog, schema and name, so the list
			// comes back sorted.
			Assert.Equal(new[] { "cm_list_a", "cm_list_b" }, Tables(this.oConn, "cm_list_%"));
			Assert.Empty(Tables(this.oConn, "cm_none_%"));
		}

		[Fact]
		public void ListColumns()
		{
			this.Exec("DROP TABLE IF EXISTS cm_columns");
			this.Exec("CREATE TABLE cm_columns (id int, name varchar(20))");
			cSQLListColumns oList = new cSQLListColumns { Statement = new cSQLStatement(this.oConn) };

			Assert.True(oList.Execute(default(__Usual), default(__Usual), "cm_columns", default(__Usual)));
			// Execute leaves the set on its first row, the id column, whose int type the driver
			// names int4.
			Assert.Equal("int4", oList.FieldGet("TYPE_NAME"));
			Assert.Equal(new[] { "id", "name" }, Rows(oList, "COLUMN_NAME"));
			// A missing table is no error: Execute succeeds and leaves the set at EOF with no
			// rows.
			Assert.True(oList.Execute(default(__Usual), default(__Usual), "cm_missing", default(__Usual)));
			Assert.True(oList.EOF);
		}

		[Fact]
		public void DeleteFileRemovesTheFile()
		{
			// Path.GetTempFileName creates the file, so this checks that _DeleteFile removes a
			// file that exists.
			string cFile = Path.GetTempFileName();
			Sql._DeleteFile(cFile);
			Assert.False(File.Exists(cFile));
		}
	}
}
