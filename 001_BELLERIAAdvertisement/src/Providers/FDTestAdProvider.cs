/*
 * Provider registered under the name "test" whose units are FDTestUnit entities rather than the
 * base entity.
 */
namespace BELLERIA.Advertisement.Providers
{
    public class FDTestAdProvider : FDAdProvider
    {

        public static readonly string PROVIDER = @"test";

        public FDTestAdProvider() : base(PROVIDER)
        {
        }

        public override IFDAdUnitEntity CreateAdEntity(FDAdUnit unit)
        {
            return new FDTestUnit(this, unit);
        }
    }
}
