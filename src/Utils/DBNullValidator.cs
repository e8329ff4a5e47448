/*
 * Converts sentinel values into DBNull.Value for command parameters: an int, float, double or
 * DateTime equal to its type's MinValue, or a null string, becomes DBNull.Value, and any other
 * value is returned boxed as it is. A bool has no sentinel and is always passed through.
 */
using System;

namespace TELNELIO.Utils
{
	public static class DBNullValidator
	{
		public static object DBNull(int testValue)
		{
			object returnValue;
			// Only exact equality counts, so -2147483647, which is one above Int32.MinValue, is
			// still sent as a number.
			if (testValue == System.Int32.MinValue)
			{
				returnValue = System.DBNull.Value;
			}
			else
			{
				returnValue = testValue;
			}
			return returnValue;
		}

		public static object DBNull(float testValue)
		{
			object returnValue;
			if (testValue == System.Single.MinValue)
			{
				returnValue = System.DBNull.Value;
			}
			else
			{
				returnValue = testValue;
			}
			return returnValue;
		}

		public static object DBNull(double testValue)
		{
			object returnValue;
			if (testValue == System.Double.MinValue)
			{
				returnValue = System.DBNull.Value;
			}
			else
			{
				returnValue = testValue;
			}
			return returnValue;
		}

		public static object DBNull(string testValue)
		{
			object returnValue;
			if (testValue == null)
			{
				returnValue = System.DBNull.Value;
			}
			else
			{
				returnValue = testValue;
			}
			return returnValue;
		}

		public static object DBNull(bool testValue)
		{
			object returnValue;
			returnValue = testValue;
			return returnValue;
		}

		public static object DBNull(DateTime testValue)
		{
			object returnValue;
			if (testValue == System.DateTime.MinValue)
			{
				returnValue = System.DBNull.Value;
			}
			else
			{
				returnValue = testValue;
			}
			return returnValue;
		}

	}
}
