namespace OBTETEC
{
    // A world tutorial step's optional receiver, told when its step starts and ends.
    public interface IWorldTutEnabled
    {
        void DoTutorialStep(int _Param);
        void EndTutorialStep();
    }
}
