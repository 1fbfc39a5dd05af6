/*
 * Stores a title, a starting folder and a default name for a property drawer to read.
 */
using UnityEngine;

namespace Dravetor {
  public class FolderPickerAttribute : PropertyAttribute {
    public string title;
    public string folder;
    public string defaultName;

    public FolderPickerAttribute(string title, string folder, string defaultName) {
      this.title = title;
      this.folder = folder;
      this.defaultName = defaultName;
    }
  }
}
