/*
 * Represents one pending change to a synced file (add, delete or rename) and appends it to an XML
 * queue file under the user's local application data folder. The typed constructor takes the
 * action as an enum. The string constructor takes the text forms that Save writes, since the
 * enum's ToString gives Add, Delete or Rename and the bool is written as true or false. Each
 * constructor strips the relative paths down to their last backslash-separated segment for Name
 * and OldName. Save reads the existing queue, adds this item and writes the whole file back.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace Garlerel.Model {
    public class UploadQueueItem {
        /// <summary>
        /// Last segment of the relative path, or the whole relative path when it has no backslash;
        /// Name reads only this field.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// Same as _name but taken from the old relative path, and null when no old path is given.
        /// </summary>
        private readonly string _oldName;

        public UploadQueueItem(string fullPath, string relPath, ActionToPerform action, bool isAlbum = false, string relOldPath = null) {
            this.FullPath = fullPath;
            this.RelativePath = relPath;
            this.RelativeOldPath = relOldPath;
            this._name = relPath;
            this._oldName = relOldPath;

            // For "Trips\\Beach\\a.jpg" the last backslash is at index 11, so Substring(12) gives
            // "a.jpg".
            if (relPath.LastIndexOf("\\") >= 0) {
                _name = relPath.Substring(relPath.LastIndexOf("\\") + 1);
            }

            if (relOldPath != null && relOldPath.LastIndexOf("\\") >= 0) {
                _oldName = relOldPath.Substring(relOldPath.LastIndexOf("\\") + 1);
            }

            this.ActionToPerform = action;
            this.IsAlbum = isAlbum;
            this.OldName = relOldPath;
        }

        /// <summary>
        /// Any action text other than the exact, case-sensitive "Add", "Delete" or "Rename" is
        /// swallowed by the catch below, leaving ActionToPerform at its enum default and IsAlbum
        /// false.
        /// </summary>
        public UploadQueueItem(string fullPath, string relPath, string action, string isAlbum = "false", string relOldPath = null) {
            this.FullPath = fullPath;
            this.RelativePath = relPath;
            this.RelativeOldPath = relOldPath;
            this._name = relPath;
            this._oldName = relOldPath;

            if (relPath.LastIndexOf("\\") >= 0) {
                _name = relPath.Substring(relPath.LastIndexOf("\\") + 1);
            }

            if (relOldPath != null && relOldPath.LastIndexOf("\\") >= 0) {
                _oldName = relOldPath.Substring(relOldPath.LastIndexOf("\\") + 1);
            }

            try {
                switch (action) {
                    case "Add":
                        this.ActionToPerform = ActionToPerform.Add;
                        break;
                    case "Delete":
                        this.ActionToPerform = ActionToPerform.Delete;
                        break;
                    case "Rename":
                        this.ActionToPerform = ActionToPerform.Rename;
                        break;
                    default:
                        // Throwing here skips the IsAlbum parse as well, because both sit in the
                        // same try block.
                        throw new InvalidCastException();
                }

                // Lower-casing lets "True" or "TRUE" parse; unparseable or null text is caught and
                // leaves IsAlbum false.
                this.IsAlbum = bool.Parse(isAlbum.ToLower());
            } catch (Exception) {
            }
            this.OldName = relOldPath;
        }

        /// <summary>
        /// Copies the derived names through the Name and OldName getters, so they are not
        /// recomputed from the paths.
        /// </summary>
        public UploadQueueItem(UploadQueueItem uploadQueueItem) {
            this.FullPath = uploadQueueItem.FullPath;
            this.RelativePath = uploadQueueItem.RelativePath;
            this.RelativeOldPath = uploadQueueItem.RelativeOldPath;
            this._name = uploadQueueItem.Name;
            this.ActionToPerform = uploadQueueItem.ActionToPerform;
            this.IsAlbum = uploadQueueItem.IsAlbum;
            this._oldName = uploadQueueItem.OldName;
        }


        public string FullPath { get; private set; }
        public string RelativePath { get; private set; }
        public string RelativeOldPath { get; private set; }
        public string Name {
            get { return this._name; }
            private set { } 
        }
        public string OldName {
            get { return this._oldName; }
            private set { } 
        }
        public ActionToPerform ActionToPerform { get; private set; }
        public bool IsAlbum { get; set; }

        public void ToOutputLog() {
        }
        public void Save() {
            // The folder path ends with a backslash so the file name can be appended directly.
            string uploadQueueDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Garlerel\";
            string uploadqueueUri = uploadQueueDirectory + "UploadQueue.xml";

            XElement xml;
            // If loading fails for any reason, such as a missing file, a fresh UploadQueue root is
            // used and the file ends up holding only this item.
            try {
                xml = XElement.Load(uploadqueueUri);
            } catch (Exception) {
                xml = new XElement("UploadQueue");
            }

            // Items are appended at the end, so the file keeps them in the order Save was called.
            xml.Add(
                new XElement("UploadQueueItem",
                    new XElement("FullPath", this.FullPath),
                    new XElement("RelativePath", this.RelativePath),
                    new XElement("RelativeOldPath", this.RelativeOldPath),
                    new XElement("ActionToPerform", this.ActionToPerform.ToString()),
                    new XElement("IsAlbum", this.IsAlbum)
                )
            );

            // Creates an empty file when none exists and closes the writer at once, so the file is
            // not held open when the XML is saved.
            if (!File.Exists(uploadqueueUri)) {
                StreamWriter x = File.CreateText(uploadqueueUri);
                x.Close();
            }

            // A failed write is ignored, and the item is then not in the saved queue.
            try {
                xml.Save(uploadqueueUri);
            } catch (Exception) {

            }
        }
    }
}
