/*
 * Keeps two lists that map a location string to a path: experiment entries tagged with an integer
 * key, and plain config entries. Lookups search experiment entries first, so an experiment entry
 * hides a config entry with the same location. Experiment entries are removed by location and key
 * or by key alone, while config entries can only be cleared together.
 */
using System.Collections.Generic;


namespace SyleRex.TG.Mediator.Config {

    /// <summary>
    /// Данный класс хранит путь к текстовым конфигам с архива
    /// </summary>
    public class ConfigFilesController {
   
        private readonly List<FilePathData> configFiles = new List<FilePathData>();
        private readonly List<FilePathData> experimentFiles = new List<FilePathData>();


        public void AddConfigFile(string location, string path) {
            configFiles.Add(new FilePathData(location, path));
        }

        public void AddExperimentFile(string location, string path, int experimentId) {
            experimentFiles.Add(new FilePathData(location, path, experimentId));
        }

        /// <summary>
        /// Returns the first match in insertion order, so a later duplicate location is never
        /// reached; returns null when neither list has the location.
        /// </summary>
        public string GetFile(string location) {
            foreach (FilePathData filePathData in experimentFiles) {
                if (filePathData.Location == location) {
                    return filePathData.Path;
                }
            }

            foreach (FilePathData filePathData in configFiles) {
                if (filePathData.Location == location) {
                    return filePathData.Path;
                }
            }

            return null;
        }

        public void RemoveExperimentFile(string location, int id) {
            // Walking from the end keeps the indices of unvisited entries valid while matches are
            // removed.
            for (int i = experimentFiles.Count - 1; i >= 0; i--) {
                FilePathData filePathData = experimentFiles[i];
                if (filePathData.Location == location && filePathData.AdditionalKey == id) {
                    experimentFiles.Remove(filePathData);
                }
            }
        }

        /// <summary>
        /// Removes every entry tagged with this key, whatever its location.
        /// </summary>
        public void ClearExperimentFiles(int id) {
            for (int i = experimentFiles.Count - 1; i >= 0; i--) {
                FilePathData filePathData = experimentFiles[i];
                if (filePathData.AdditionalKey == id) {
                    experimentFiles.Remove(filePathData);
                }
            }
        }

        public void ClearConfigFiles() {
            configFiles.Clear();
        }
    }
}
