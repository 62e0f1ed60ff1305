/*
 * Persists loading state as one model file keyed by the app id: whether a downloaded config is
 * waiting, plus experiment and event string lists. Load must run before any property or Save,
 * because the model and persistence manager stay null until then. Each Save writes the whole
 * model.
 */
using System.Collections.Generic;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Mediator.Utils;
using UnityEngine;
using SyleRex.TG.Core;

namespace SyleRex.TG.Mediator.Config
{
    public static class ConfigLoadingInfo
    {
        public class ConfigLoadingInfoModel
        {
            /// <summary>
            /// Set after a remote config update, then cleared once CopyNewConfig installs or
            /// discards the download.
            /// </summary>
            public bool Config;
            public List<string> Experiments = new List<string>();
            public List<string> Events = new List<string>();
        }

        static ConfigLoadingInfoModel configLoadingInfoModel;

        static PersistenceManager persistence;

        public static bool Config
        {
            get { return configLoadingInfoModel.Config; }
            set { configLoadingInfoModel.Config = value; }
        }

        public static List<string> Experiments
        {
            get { return configLoadingInfoModel.Experiments; }
            set { configLoadingInfoModel.Experiments = value; }
        }

        public static List<string> Events
        {
            get { return configLoadingInfoModel.Events; }
            set { configLoadingInfoModel.Events = value; }
        }

        public static void Save()
        {
            persistence.Save(configLoadingInfoModel);
        }

        public static void Load()
        {
            persistence = new PersistenceManager(TGFilesPaths.ConfigInfo, TGSettings.Load().AppId);

            configLoadingInfoModel = persistence.Load(new ConfigLoadingInfoModel());

            // A null result is replaced by an empty model and saved at once, so the file exists
            // for later loads.
            if (configLoadingInfoModel == null)
            {
                configLoadingInfoModel = new ConfigLoadingInfoModel();
                Save();
            }
        }
    }
}
