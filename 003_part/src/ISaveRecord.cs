/*
 * Save-record contract with ISaveData's members plus GetSummary: getters for values, tags and
 * scalar fields, dictionary-driven updates, metadata input and string serialization.
 */
using System.Collections.Generic;

internal interface ISaveRecord
{
    Dictionary<string, string> GetValues();
    List<string> GetTags();
    string GetVersion();
    string GetId();
    double GetScore();
    string GetTitle();
    string GetPath();
    string GetCategory();
    string GetSummary();
    string GetDescription();
    string GetKind();
    bool TryApplyChanges(Dictionary<string, object> changes);
    void ApplyChanges(Dictionary<string, object> changes);
    void ApplyMetadata(Dictionary<string, string> env);
    string Serialize();
}
