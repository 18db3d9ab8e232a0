/*
 * A named provider that owns unit entities, looked up by placement.
 */
namespace BELLERIA.Advertisement
{
    public interface IFDAdProvider : IFDAdPlayable
    {
        IFDAdvertisement Advertisement { get; set; }
        string Provider { get; }

        IFDAdProvider AddUnit(FDAdUnit unit);
        IFDAdUnitEntity GetUnitEntity(FDAdPlacement placement);
    }
}
