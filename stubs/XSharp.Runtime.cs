// Stand-in for the X# runtime (XSharp.Core, XSharp.RT), which no registry here serves: only the members
// that src calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace XSharp
{
	public readonly struct __Date
	{
		internal readonly DateTime dValue;

		public __Date(int nYear, int nMonth, int nDay)
		{
			this.dValue = new DateTime(nYear, nMonth, nDay);
		}
	}

	// A pointer to a null-terminated ANSI string; it has a pointer's layout, so it is passed to native code as one.
	public readonly struct __Psz
	{
		internal readonly IntPtr pAddress;

		public __Psz(IntPtr pAddress)
		{
			this.pAddress = pAddress;
		}
	}

	// A value of any type; the default is NIL.
	public readonly struct __Usual
	{
		internal readonly object oValue;

		internal __Usual(object oValue)
		{
			this.oValue = oValue;
		}

		public static implicit operator __Usual(int nValue) => new __Usual(nValue);
		public static implicit operator __Usual(string cValue) => new __Usual(cValue);
		public static explicit operator string(__Usual uValue) => (string)uValue.oValue;
	}

	public class __Array
	{
		protected __Usual[] aElements;

		public __Array(__Usual[] aElements)
		{
			this.aElements = aElements;
		}

		internal object[] _Objects() => Array.ConvertAll(this.aElements, uValue => (object)uValue);
	}

	public class Error : Exception
	{
		public virtual string SubSystem { get; set; }
		public virtual uint Gencode { get; set; }
		public virtual string SubCodeText { get; set; }
		public virtual string Description { get; set; }
	}
}

namespace XSharp.Core
{
	public static class Functions
	{
		// The global date format that DToC follows.
		private static string cDateFormat = "MM/DD/YYYY";

		public static string GetDateFormat() => cDateFormat;

		public static void SetDateFormat(string cFormat)
		{
			cDateFormat = cFormat;
		}

		public static uint SLen(string cString) => (uint)(cString?.Length ?? 0);

		// 1-based position of cSearch in cTarget, 0 when absent.
		public static uint At2(string cSearch, string cTarget) => At3(cSearch, cTarget, 0);

		// The same, searching past the first dwOffset characters.
		public static uint At3(string cSearch, string cTarget, uint dwOffset)
		{
			return dwOffset > cTarget.Length ? 0 : (uint)(cTarget.IndexOf(cSearch, (int)dwOffset, StringComparison.Ordinal) + 1);
		}
	}
}

namespace XSharp.RT
{
	public static class Functions
	{
		public static string DToC(__Date dDate)
		{
			return XSharp.Core.Functions.GetDateFormat().Replace("YYYY", dDate.dValue.Year.ToString("D4"))
				.Replace("MM", dDate.dValue.Month.ToString("D2")).Replace("DD", dDate.dValue.Day.ToString("D2"));
		}

		// A zero-filled unmanaged block, or IntPtr.Zero when none can be had.
		public static unsafe IntPtr MemAlloc(uint dwBytes)
		{
			try
			{
				IntPtr pBlock = Marshal.AllocHGlobal((nint)dwBytes);
				NativeMemory.Clear((void*)pBlock, dwBytes);
				return pBlock;
			}
			catch (OutOfMemoryException)
			{
				return IntPtr.Zero;
			}
		}

		public static void MemFree(IntPtr pBlock) => Marshal.FreeHGlobal(pBlock);

		public static IntPtr StringAlloc(string cString) => Marshal.StringToHGlobalAnsi(cString);

		public static string Psz2String(__Psz pszString) => Marshal.PtrToStringAnsi(pszString.pAddress);

		public static bool IsString(__Usual uValue) => uValue.oValue is string;

		// 1-based start, clipped to the string.
		public static string SubStr(string cString, int nStart, int nLen)
		{
			int nIndex = Math.Max(nStart, 1) - 1;
			return nIndex >= cString.Length ? "" : cString.Substring(nIndex, Math.Clamp(nLen, 0, cString.Length - nIndex));
		}

		// Calls the application's function of that name, a public static one on a class named Functions,
		// with one __Usual per argument; NIL where the application defines none.
		public static __Usual _CallClipFunc(string cName, __Array aArgs)
		{
			foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type oType in oAssembly.IsDynamic ? Type.EmptyTypes : oAssembly.GetExportedTypes())
				{
					MethodInfo oMethod = oType.Name == "Functions" ? oType.GetMethod(cName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase) : null;
					if (oMethod != null)
					{
						object oResult = oMethod.Invoke(null, aArgs._Objects());
						return oResult is __Usual uResult ? uResult : new __Usual(oResult);
					}
				}
			}
			return default;
		}
	}
}

namespace XSharp.Internal
{
	public static class CompilerServices
	{
		// The copy is added to aList, for String2PszRelease to free.
		public static IntPtr String2Psz(string cString, List<IntPtr> aList)
		{
			IntPtr pszString = XSharp.RT.Functions.StringAlloc(cString);
			aList.Add(pszString);
			return pszString;
		}

		public static void String2PszRelease(List<IntPtr> aList)
		{
			aList.ForEach(XSharp.RT.Functions.MemFree);
			aList.Clear();
		}
	}
}
