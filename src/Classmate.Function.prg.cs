using System;
#pragma warning disable 1591

namespace Classmate
{
	/// <summary>
	/// The error that Classmate's classes report: SQL errors from GetSQLError, and failed allocations.
	/// </summary>
	public class CmError : XSharp.Error
	{
	}
}

namespace Classmate_Function
{
	public static class Functions
	{
		public static void ThrowOutOfMemoryError(string cSubSystem)
		{
			// Raised where an unmanaged buffer could not be allocated.
			throw new Classmate.CmError { SubSystem = cSubSystem, Description = "Out of memory" };
		}
	}
}
