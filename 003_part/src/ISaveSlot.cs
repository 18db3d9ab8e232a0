/*
 * Save-slot contract: unlike ISaveData it has GetName and GetSummary but no version, score,
 * description or kind getters; same update and serialization methods.
 */
using System.Collections.Generic;

internal interface ISaveSlot
{
    Dictionary<string, string> GetValues();
    List<string> GetTags();
    string GetName();
    string GetId();
    string GetTitle();
    string GetPath();
    string GetCategory();
    string GetSummary();
    bool TryApplyChanges(Dictionary<string, object> changes);
    void ApplyChanges(Dictionary<string, object> changes);
    void ApplyMetadata(Dictionary<string, string> env);
    string Serialize();
}
