/*
 * State that can be reset, saved into one int and restored from it.
 */
namespace PlantsGame
{
    public interface ISimpleState
    {
        void Reset();

        int Save();

        void Load(int state);
    }
}
