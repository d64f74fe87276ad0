/*
 * Tells whether a type's TypeCode is one of eleven integer, floating-point or decimal codes; enums
 * count through their underlying code, while Char, Boolean and nullable types don't.
 */
using System;

namespace TelvoTix
{
	public static class TypeExtensions
	{
		public static bool IsNumeric(this Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	}
}
