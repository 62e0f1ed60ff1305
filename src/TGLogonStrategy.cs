/*
 * Builds the secondary identifier used at logon: a platform-tagged id from the advertising id, or
 * from a fresh GUID when a new primary id is forced.
 */
using System;
using Newtonsoft.Json.Linq;
using EVDEFEN.Model;
using UnityEngine;

public class TGLogonStrategy : EVDEFEN.ILogonStrategy
{
 public EVDEFEN.Model.SecondaryIdentifier GenerateSecondaryIdentifier() 
  {
    string advertisingId = UserData.AdvertisingId;
    // TEST stays as the fallback for any platform the switch does not list, such as Linux.
    SecondaryIdType sidType = SecondaryIdType.TEST;

    switch (Application.platform)
    {
    case RuntimePlatform.Android:
      sidType = SecondaryIdType.PLATFORM_ANDROID;
      break;
    case RuntimePlatform.IPhonePlayer:
      sidType = SecondaryIdType.PLATFORM_IOS;
      break;
    case RuntimePlatform.WindowsPlayer:
    case RuntimePlatform.WindowsEditor:
      sidType = SecondaryIdType.PLATFORM_WINDOWS;
      break;
    case RuntimePlatform.OSXPlayer:
    case RuntimePlatform.OSXEditor:
      sidType = SecondaryIdType.PLATFORM_MAC;
      break;
    case RuntimePlatform.WebGLPlayer:
      sidType = SecondaryIdType.PLATFORM_WEBGL;
      break;
    }

    // With IsForceNewPrimaryId set, each call yields a different id, so the stored advertising id
    // is ignored.
    string primaryId = EVDEFEN.Model.SecondaryIdentifier.CreateSecondaryId(sidType, BackendService.IsForceNewPrimaryId ? Guid.NewGuid().ToString() : advertisingId);

    return CreateSID(primaryId);
  }

  public EVDEFEN.Model.SecondaryIdentifier CreateSID(string id, JObject idMeta = null)
  {
    // A null idMeta becomes an empty JObject, so meta is never null.
    SecondaryIdentifier sid = new SecondaryIdentifier()
    {
      id = id,
      data = new SecondaryIdData()
      {
        meta = idMeta ?? new JObject()
      }
    };

    return sid;
  }
}
