/*
 * Pause and resume, passed down from the behaviour to providers to unit entities.
 */
namespace BELLERIA.Advertisement
{
    public interface IFDAdPlayable
    {
        void Pause();
        void Resume();
    }
}
