// A caller's part: connects to a DSN and prints the tables that match a name pattern, each with its columns.
// Arguments: DSN USER PASSWORD [TABLE_PATTERN]
using System;
using XSharp;

namespace Classmate.Example
{
	internal static class Program
	{
		private static int Main(string[] aArgs)
		{
			cSQLConnection oConn = new cSQLConnection();
			if (!oConn.Connect(aArgs[0], aArgs[1], aArgs[2]))
			{
				XSharp.Error oError = oConn.Error;
				Console.WriteLine("Connect failed: " + oError.SubCodeText + " " + oError.Description);
				return 1;
			}

			cSQLListTables oTables = new cSQLListTables { Statement = new cSQLStatement(oConn) };
			cSQLListColumns oColumns = new cSQLListColumns { Statement = new cSQLStatement(oConn) };
			oTables.Execute(default(__Usual), default(__Usual), aArgs.Length > 3 ? aArgs[3] : "%", "TABLE");
			for (; !oTables.EOF; oTables.Skip())
			{
				string cTable = oTables.FieldGet("TABLE_NAME");
				Console.WriteLine(cTable);
				oColumns.Execute(default(__Usual), default(__Usual), cTable, default(__Usual));
				for (; !oColumns.EOF; oColumns.Skip())
				{
					Console.WriteLine("\t" + oColumns.FieldGet("COLUMN_NAME") + " " + oColumns.FieldGet("TYPE_NAME"));
				}
			}
			oConn.Close();
			return 0;
		}
	}
}
