/*
 * Stores the seed and the two rules hashes needed to replay a generated track, serialised behind a
 * 16-bit version number. VerifyRulesCanLoad checks that both rule sets can be found for those
 * hashes, either as the current resource content or as a cached copy.
 */
using System.IO;

public class WorldBuilderRecordingInfo {
  const int SAVE_FILE_VERSION = 1;

  public int seed;
  public string rulesHash;
  public string propRulesHash;

  private void SetInfo(string rulesHash, string propRulesHash) {
    this.rulesHash = rulesHash;
    this.propRulesHash = propRulesHash;
  }

  public void Read(BinaryReader bin) {
    // Versions other than 1 are consumed as the header only, and the fields keep their previous
    // values.
    int version = bin.ReadUInt16();
    if (version == 1) ReadV1(bin);
  }

  private void ReadV1(BinaryReader bin) {
    seed = bin.ReadInt32();
    rulesHash = bin.ReadString();
    propRulesHash = bin.ReadString();
  }

  public void Write(BinaryWriter bin) {
    bin.Write((ushort)SAVE_FILE_VERSION);
    bin.Write(seed);
    bin.Write(rulesHash);
    bin.Write(propRulesHash);
  }

  /// <summary>
  /// A hash that matches the current file passes. If it does not match, the hash passes only when a
  /// cached copy of the rules under that hash exists.
  /// </summary>
  private bool GetHashValid(string path, string hash) {
    string contents, actualHash;

    GenerationRules.GetContentsAndHashOfFile(path, out contents, out actualHash);

    if (string.Compare(hash, actualHash) != 0) {
      string cachedContents;
      if (GenerationRules.GetContentsOfCachedRules(out cachedContents, hash)) {
        return true;
      }
      return false;
    }
    return true;
  }

  public bool VerifyRulesCanLoad() {
    return
      GetHashValid(Global.ResourceRoot + "/rules", rulesHash) &&
      GetHashValid(Global.ResourceRoot + "/prop_rules", propRulesHash);
  }
}
