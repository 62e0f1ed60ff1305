/*
 * Builds every on-disk location used by the TG code from one root, Unity's persistent data folder.
 * Bundle data lives under three sibling trees, bundles/current, bundles/preparing and bundles/old,
 * each with cfg, experiments and events subfolders. Single state files such as profile,
 * credentials and analytics sit directly in the root. Every path property is recomputed on each
 * read, and only the root is cached.
 */
using System;
using UnityEngine;
using System.IO;


namespace SyleRex.TG.Core
{
	
	/// <summary>
	/// Колекция адресов всех файлов.
	/// </summary>
	public static class TGFilesPaths
	{
		/// <summary>
		/// Cached root; stays empty until PersistentDataPath is first read.
		/// </summary>
		private static string persistentDataPath;
		public static string PersistentDataPath
		{
			get {
				// A null or empty cache triggers a read of Application.persistentDataPath, so the
				// Unity value is fetched once and reused afterwards.
				if (String.IsNullOrEmpty (persistentDataPath)) {
					persistentDataPath = Application.persistentDataPath;
				}

				return persistentDataPath;
			}
		}

		/// <summary>
		/// The segment holds a forward slash and is passed to Path.Combine as is; with root R,
		/// Config resolves to R, bundles/current, cfg and config.json joined in that order.
		/// </summary>
		public static string CurrentBundlesFolder{get{return Path.Combine (PersistentDataPath, "bundles/current");}}
		public static string CurrentConfigFolder{get{return Path.Combine (CurrentBundlesFolder, "cfg");}}
		public static string CurrentExperimentsFolder{get{return Path.Combine (CurrentBundlesFolder, "experiments");}}
		public static string CurrentEventsFolder{get{return Path.Combine (CurrentBundlesFolder, "events");}}
		public static string ConfigManifest{get{return Path.Combine (CurrentConfigFolder, "manifest.json");}}
		public static string Config{get{return Path.Combine (CurrentConfigFolder, "config.json");}}
		
		
		public static string PreparingBundlesFolder {get{return Path.Combine (PersistentDataPath, "bundles/preparing");}}
		public static string PreparingConfigFolder{get{return Path.Combine (PreparingBundlesFolder, "cfg");}}
		public static string PreparingExperimentsFolder{get{return Path.Combine (PreparingBundlesFolder, "experiments");}}

		public static string PreparingEventsFolder{get{return Path.Combine (PreparingBundlesFolder, "events");}}
		
		
		
		public static string OldBundlesFolder {get{return Path.Combine (PersistentDataPath, "bundles/old");}}
		public static string OldConfigFolder{get{return Path.Combine (OldBundlesFolder, "cfg");}}
		public static string OldExperimentsFolder{get{return Path.Combine (OldBundlesFolder, "experiments");}}
		public static string OldEventsFolder{get{return Path.Combine (OldBundlesFolder, "events");}}
		
		
		
		/// <summary>
		/// These files are joined straight onto the root, so none of them lies inside the current,
		/// preparing or old trees.
		/// </summary>
		public static string ConfigInfo{get{return Path.Combine (PersistentDataPath, "configInfo.tg");}}
		

		public static string ExperimentsParticipation{get{return Path.Combine (PersistentDataPath, "experimentsParticipation.tg");}}
		public static string GameEventsParticipation{get{return Path.Combine (PersistentDataPath, "eventsParticipation.tg");}}
		

		public static string Profile{get{return Path.Combine (PersistentDataPath, "profileV002.tg");}}
		public static string UserActivity{get{return Path.Combine (PersistentDataPath, "activity.tg");}}
		
		public static string LastSavedProfile{get{return Path.Combine (PersistentDataPath, "savedprofile.tg");}}
		public static string TransactionsToSave{get{return Path.Combine (PersistentDataPath, "transactions.tg");}}
		public static string Credentials{get{return Path.Combine (PersistentDataPath, "credentials.tg");}}
		public static string Analytics{get{return Path.Combine(PersistentDataPath, "analytics.tg");}}
		
		
	}
	

}
