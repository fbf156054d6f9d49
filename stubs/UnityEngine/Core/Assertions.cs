// Stand-in for the Unity engine's UnityEngine.Assertions: a failed check throws AssertionException; no raiseExceptions switch, no message formatting.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        static void Fail(string message, string userMessage) { throw new AssertionException(message, userMessage); }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(Object value, string message = null) { if (value != null) Fail("Value was not Null", message); }
        public static void IsNotNull(Object value, string message = null) { if (value == null) Fail("Value was Null", message); }
        public static void IsNull<T>(T value, string message = null) where T : class { if (value != null) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value, string message = null) where T : class { if (value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
        }
    }
}
