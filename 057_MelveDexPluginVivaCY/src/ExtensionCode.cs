namespace MelveDex.Plugin.VivaCY
{
  /// <summary>
  /// Single-letter extension codes that pick which receipt a reprint returns: the last transaction
  /// or the last batch.
  /// </summary>
  class ExtensionCode
  {
    /// <summary>
    /// Last Transaction
    /// </summary>
    public const string REPRINTLASTTRANS = "L";

    /// <summary>
    /// EndOfDay
    /// </summary>
    public const string REPRINTLASTBATCH = "B";
  }
}
