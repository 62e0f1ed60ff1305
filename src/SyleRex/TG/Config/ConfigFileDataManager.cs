/*
 * Keeps a list of location-to-path entries, each tagged with an integer key, that override the
 * base manager's file lookup. GetFile checks these entries in the order they were added and falls
 * back to the base lookup only when no location matches, so removing entries restores the base
 * result.
 */
using System.Collections.Generic;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG.Config
{
    public class ConfigFileDataManager : FileDataManager
    {
        /// <summary>
        /// Duplicate locations are allowed; the earliest added entry for a location is the one
        /// GetFile returns.
        /// </summary>
        private List<FilePathData> experimentFiles = new List<FilePathData>();

        public ConfigFileDataManager()
        {
        }

        public void AddExperimentFile(string location, string path, int Id)
        {
            experimentFiles.Add(new FilePathData(location, path, Id));
        }

        public override string GetFile(string location)
        {
            // This is a linear scan, so a lookup costs one comparison per stored entry before the
            // base lookup is reached.
            foreach (FilePathData file in experimentFiles)
            {
                if (file.Location == location)
                {
                    return file.Path;
                }
            }
            // The base lookup is reached when the list is empty or when no entry has this exact
            // location.
            return base.GetFile(location);
        }

        public void RemoveExperiment(int id)
        {
            // Walking backwards keeps the remaining indices valid after a removal, so adjacent
            // matching entries are not skipped.
            for (int i = experimentFiles.Count - 1; i >= 0; i--)
            {
                FilePathData file = experimentFiles[i];
                if (file.AdditionalKey == id)
                {
                    experimentFiles.Remove(file);
                }
            }
        }

        public void RemoveExperimentFile(string location, int id)
        {
            // Only entries matching both key and location are removed; other locations under the
            // same key stay.
            for(int i= experimentFiles.Count-1; i >= 0; i--)
            {
                FilePathData file = experimentFiles[i];
                if (file.AdditionalKey == id && file.Location == location)
                {
                    experimentFiles.Remove(file);
                }
            }
        }
    }
}
