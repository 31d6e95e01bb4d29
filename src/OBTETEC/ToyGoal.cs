/*
 * Toy goal kinds. None is -1, so ToyBuuble is 0.
 */
namespace OBTETEC
{
    public enum ToyGoal
    {
        None = -1, ToyBuuble, Toy1, Toy2, Toy3, Toy4
    }
}
