using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine.Assertions;

public static class Assert {
    /// <summary>
    /// Assert only in the editor for perf reasons during editor play tests
    /// </summary>
    /// <remarks>This assert will not work inside of an async/await method</remarks>
    [Conditional("UNITY_EDITOR")]
    [ContractAnnotation(
        "halt <= condition: false"
    )]
    public static void Editor(bool condition, string message) {
        // Outside UNITY_EDITOR the Conditional attribute removes the whole call, argument
        // evaluation included.
        if (!condition) {
            var exception = new AssertionException(message, "Ask a programmer for help NOW");
            // A SecurityException from logging is swallowed so the assertion still throws.
            try {
                UnityEngine.Debug.LogException(exception);
            } catch (System.Security.SecurityException) { }
            throw exception;
        }
    }
}
