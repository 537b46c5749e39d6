/*
 * Runtime assertion helpers: each MustBe check computes whether its condition holds, reports a
 * failure through HandleError, and returns the result so callers can branch on it. HandleError is
 * compiled in only when CI_DEBUG is defined. Without that symbol, calls to it are removed, so
 * checks still run and return results but log nothing and never pause. The short overloads supply
 * a default message and forward to the overload that takes a message.
 */
using System;
using Pridedex.Logging;

public static class MWAssert
{
	/// <summary>
	/// Stored as float but widened to double when passed as the tolerance below.
	/// </summary>
	private const float DEFAULT_EPSILON = 0.0001f;

	/// <summary>
	/// Conditional means every call site is dropped at compile time unless CI_DEBUG is defined;
	/// Debug.Break only pauses when running in the editor.
	/// </summary>
	[System.Diagnostics.Conditional("CI_DEBUG")]
	static void HandleError(string message)
	{
		Journal.LogError(JigsawConstants.JOURNAL_GROUP_ASSERT, message);
		UnityEngine.Debug.Break();
	}

	public static void Fail(string message)
	{
		HandleError(message);
	}

	public static bool MustBeApproximatelyEqual(double actual, double expected)
	{
		return MustBeApproximatelyEqual(actual, expected, "Values are not equal", DEFAULT_EPSILON);
	}

	public static bool MustBeApproximatelyEqual(double actual, double expected, string message, double tolerence)
	{
		// Strict comparison: with tolerance 0.0001, actual 1.0 and expected 1.00005 pass, while a
		// difference of exactly the tolerance fails.
		bool isValid = Math.Abs(actual - expected) < tolerence;
		if (!isValid)
		{
			HandleError(message);
		}
		return isValid;
	}

	public static bool MustBeEqual(bool actual, bool expected)
	{
		// The message is concatenated here even when HandleError is compiled out, because the
		// concatenation is an argument to this overload, not to HandleError.
		return MustBeEqual(actual, expected, "Values are not equal: " + actual + " != " + expected);
	}

	public static bool MustBeEqual(bool actual, bool expected, string message)
	{
		bool isValid = (actual == expected);
		if (!isValid)
		{
			HandleError(message);
		}
		return isValid;
	}

	public static bool MustBeEqual(long actual, long expected)
	{
		return MustBeEqual(actual, expected, "Values are not equal: " + actual + " != " + expected);
	}

	public static bool MustBeEqual(long actual, long expected, string message)
	{
		bool isValid = (actual == expected);
		if (!isValid)
		{
			HandleError(message);
		}
		return isValid;
	}

	public static bool MustBeEqual(string actual, string expected)
	{
		return MustBeEqual(actual, expected, "Values are not equal");
	}

	public static bool MustBeEqual(string actual, string expected, string message)
	{
		bool isValid = string.Equals(actual, expected);
		if (!isValid)
		{
			HandleError(message);
		}
		return isValid;
	}

	public static bool MustBeEqual(object actual, object expected)
	{
		return MustBeEqual(actual, expected, "Values are not equal");
	}

	public static bool MustBeEqual(object actual, object expected, string message)
	{
		// Two nulls count as equal, and one null fails; Equals is only called when both are
		// non-null, so a null actual cannot throw.
		bool bothAreNull = (actual == null) && (expected == null);
		bool bothAreNotNull = !((actual == null) || (expected == null));
		bool isValid = bothAreNull || (bothAreNotNull && actual.Equals(expected));

		if (!isValid)
		{
			HandleError(message);
		}

		return isValid;
	}

	public static bool MustBeTrue(bool condition)
	{
		return MustBeTrue(condition, "Should have been true");
	}

	public static bool MustBeTrue(bool condition, string message)
	{
		if (!condition)
		{
			HandleError(message);
		}
		return condition;
	}

	public static bool MustBeFalse(bool condition)
	{
		return MustBeFalse(condition, "Should have been true");
	}

	public static bool MustBeFalse(bool condition, string message)
	{
		if (condition)
		{
			HandleError(message);
		}
		return !condition;
	}

	public static bool MustBeNull(object obj)
	{
		return MustBeNull(obj, "Should have been null: " + obj);
	}

	public static bool MustBeNull(object obj, string message)
	{
		bool isNull = (obj == null);
		if (!isNull)
		{
			HandleError(message);
		}
		return isNull;
	}

	public static bool MustNotBeNull(object obj)
	{
		return MustNotBeNull(obj, "Should NOT have been null");
	}

	public static bool MustNotBeNull(object obj, string message)
	{
		bool isNull = (obj == null);
		if (isNull)
		{
			HandleError(message);
		}
		return !isNull;
	}

	public static bool MustBeValidIndex(long index, long size)
	{
		return MustBeValidIndex(index, size, "Invalid index");
	}

	public static bool MustBeValidIndex(long index, long size, string message)
	{
		// Valid range is 0 to size minus 1, so a size of 0 or less rejects every index.
		bool isValid = (index >= 0) && (index < size);
		if (!isValid)
		{
			HandleError(message);
		}
		return isValid;
	}
}
