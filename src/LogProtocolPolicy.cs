/*
 * Discards every Log overload, and in OnException writes to the Unity console only exceptions that
 * are an OutOfSyncVaultVersionException.
 */
using System;
using EVDEFEN;
using EVDEFEN.Model;
using UnityEngine;

public class LogProtocolPolicy : UnityDebugProtocolPolicy
{
  public override void Log(String s)
  {
  }

  public override void Log(String format, object arg0) { }

  public override void Log(String format, params object[] arg)
  {
  }

  public override void OnException(Exception ex)
  {
    bool errorOnConsole = true;
    var vvex = ex as OutOfSyncVaultVersionException;
    // This overwrites the initial true, so exceptions of any other type are dropped.
    errorOnConsole = vvex != null;

    if (errorOnConsole)
      Debug.LogError(string.Format("Exception: {0}", ex));
  }
}
