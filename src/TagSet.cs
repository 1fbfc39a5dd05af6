/*
 * Packs space-separated tag names into a 64-bit mask, giving each distinct lower-cased name one
 * bit from a registry shared by all instances, so set tests are single AND operations.
 */
using System.Collections.Generic;
using System.Linq;

public class TagSet {
  public static int tagIndex = 0;
  public static Dictionary<string, int> allTags = new Dictionary<string, int>();
  public ulong tags = 0;

  public TagSet(string tagStrings) {
    if (tagStrings.Length > 0) {
      foreach (var tag in tagStrings.Split(' ')) {
        var newTag = tag.ToLowerInvariant();
        var newTagIndex = 0;
        // A name seen before reuses its bit; e.g. "Fire Air" on an empty registry gives fire bit 0
        // and air bit 1, so tags is 3.
        if (!allTags.TryGetValue(newTag, out newTagIndex)) {
          newTagIndex = tagIndex++;
          allTags.Add(newTag, newTagIndex);
        }
        tags |= 1UL << newTagIndex;
      }
    }
  }

  private bool match(TagSet other) {
    return (other.tags & this.tags) != 0;
  }

  public bool Match(TagSet whiteList, TagSet blackList) {
    // A blacklist hit always wins; after that, an empty whitelist admits everything, otherwise any
    // shared bit does.
    if (!blackList.IsEmpty() && blackList.match(this)) {
      return false;
    }
    if (whiteList.IsEmpty()) {
      return true;
    }
    return whiteList.match(this);
  }

  public override string ToString() {
    var list = new List<string>();
    for (var i = 0; i < 64; i++) {
      var value = 1UL << i;
      if ((tags & value) > 0) {
        var tag = allTags.FirstOrDefault(x => x.Value == i).Key;
        if (tag.Trim().Length > 0) {
          list.Add(tag);
        }
      }
    }
    return string.Join(" ", list.ToArray());
  }

  public bool IsEmpty() {
    return tags == 0;
  }
}
