/*
 * Save-data contract: getters for string-keyed values, tags, version, id, score and text fields, a
 * bool-returning and a void change method, metadata input and serialization.
 */
using System.Collections.Generic;

internal interface ISaveData
{
    Dictionary<string, string> GetValues();
    List<string> GetTags();
    string GetVersion();
    string GetId();
    double GetScore();
    string GetTitle();
    string GetPath();
    string GetCategory();
    string GetDescription();
    string GetKind();
    bool TryApplyChanges(Dictionary<string, object> changes);
    void ApplyChanges(Dictionary<string, object> changes);
    void ApplyMetadata(Dictionary<string, string> env);
    string Serialize();
}
