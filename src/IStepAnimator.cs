namespace Tools
{
    /// <summary>
    /// Shows one step of an animation, t going from 0 to 1.
    /// </summary>
    public interface IStepAnimator
    {
        void ApplyAnimationStep(float t);
    }
}
